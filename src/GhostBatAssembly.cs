/*
 * Supplies the name, version, author details and description that Grasshopper shows for the
 * plug-in.
 */
using System;
using Grasshopper.Kernel;

public class GhostBatAssembly : GH_AssemblyInfo
{
    public override string Name => "GhostBat";
    public override string Version => "1.0.0";
    public override string AuthorName => "Sample Author";
    public override string AuthorContact => "author@mail.example";
    public override string Description => "Audio sampling and modeling tools for Grasshopper.";
}
