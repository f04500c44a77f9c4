// The host's part of GhostBat, standing in for Grasshopper (not served), and no more: it loads GhostBat.gha as
// Grasshopper does, lists what it holds, and runs one component or parameter on inputs from the command line.
//   GhostBatHost <GhostBat.gha> list
//   GhostBatHost <GhostBat.gha> <component nickname> [input ...] [--solves N] [--wait S]
//   GhostBatHost <GhostBat.gha> <parameter nickname>
// An input is a value, a comma-separated list ("" is an empty one), @file (a file of numbers), grid:NX,NY (a
// flat mesh of NX x NY unit quads at z=0, as Grasshopper's Mesh Plane gives), or - to leave it empty so that it
// takes its default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

/// <summary>
/// Loads the assembly named by the first argument and makes one instance of each non-abstract
/// exported type derived from GH_ActiveObject, through its parameterless constructor. With "list"
/// it prints them all; otherwise it picks the one whose nickname equals the second argument. Run
/// handles a component: it puts the parsed inputs on its input parameters in order, solves the
/// requested number of times, and prints every output and the runtime messages after each solve.
/// SelectFile handles a parameter: it clicks the parameter's first menu item and prints the data
/// the parameter then holds. Main returns 2 for bad usage or an unknown nickname, and 0 once the
/// run finishes.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: GhostBatHost <GhostBat.gha> list | <nickname> [input ...] [--solves N] [--wait S]");
            return 2;
        }

        // The list is built before anything prints, so a constructor that throws stops the program
        // even for "list".
        var types = Assembly.LoadFrom(args[0]).GetExportedTypes().Where(t => !t.IsAbstract).ToList();
        var objects = types.Where(t => typeof(GH_ActiveObject).IsAssignableFrom(t)).Select(t => (GH_ActiveObject)Activator.CreateInstance(t)).ToList();

        if (args[1] == "list")
        {
            // Single throws unless exactly one exported type derives from GH_AssemblyInfo.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine($"{info.Name} {info.Version} by {info.AuthorName} <{info.AuthorContact}>: {info.Description}");
            foreach (var obj in objects)
            {
                // The icon may be null, and then both sizes print empty, as "icon x".
                var icon = obj.Icon_24x24;
                Console.WriteLine($"{(obj is GH_Component ? "component" : "parameter")} {obj.Name} ({obj.NickName}) in {obj.Category} > {obj.SubCategory}, icon {icon?.Width}x{icon?.Height}");
                PrintMessages(obj);
            }
            return 0;
        }

        // This gives null when nothing matches, but it throws if two objects share the nickname.
        var target = objects.SingleOrDefault(o => o.NickName == args[1]);
        if (target == null)
        {
            Console.Error.WriteLine($"No component or parameter with the nickname {args[1]}.");
            return 2;
        }

        if (target is GH_Component component)
            Run(component, args.Skip(2).ToList());
        else
            SelectFile(target);
        return 0;
    }

    static void Run(GH_Component component, List<string> args)
    {
        int solves = 1;
        double wait = 0;
        var inputs = new List<string>();
        // --solves and --wait take the next argument and may stand anywhere among the inputs;
        // given last with no value, they throw.
        for (int i = 0; i < args.Count; i++)
        {
            if (args[i] == "--solves")
                solves = int.Parse(args[++i]);
            else if (args[i] == "--wait")
                wait = double.Parse(args[++i], CultureInfo.InvariantCulture);
            else
                inputs.Add(args[i]);
        }

        // Inputs map to parameters by position: more inputs than parameters throws, and fewer
        // leaves the rest empty, so they give their defaults.
        for (int i = 0; i < inputs.Count; i++)
        {
            var input = component.Params.Input[i];
            if (inputs[i] == "-")
                continue;
            // "" splits into no items, but AddVolatileDataList still makes the branch, so the
            // solver reads an empty list instead of the default; an item input takes the whole
            // text unsplit.
            if (input.Access == GH_ParamAccess.list)
                input.AddVolatileDataList(new GH_Path(0), Items(inputs[i]).Select(item => Parse(input, item)).ToList());
            else
                input.AddVolatileData(new GH_Path(0), 0, Parse(input, inputs[i]));
        }

        // Inputs keep their data between passes, because ExpireSolution clears only outputs and
        // messages; a solves value of 0 or less solves and prints nothing.
        for (int s = 1; s <= solves; s++)
        {
            component.ExpireSolution(true);
            if (solves > 1)
                Console.WriteLine($"solution {s}:");
            foreach (var output in component.Params.Output)
            {
                Console.WriteLine($"{output.Name} ({output.NickName}):");
                // AllData(true) skips nulls, so a null output value prints no line.
                foreach (var item in output.VolatileData.AllData(true))
                    Console.WriteLine("  " + item);
            }
            PrintMessages(component);
        }

        // The wait falls after the last solve and before RemovedFromDocument, so the component
        // stays in place for S seconds after its output is printed.
        Thread.Sleep(TimeSpan.FromSeconds(wait));
        component.RemovedFromDocument(new GH_Document());
    }

    static string[] Items(string text) =>
        (text.StartsWith("@") ? File.ReadAllText(text.Substring(1)) : text).Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// TypeName chooses the conversion. Numbers use the invariant culture, so the decimal mark is
    /// ".", and any unlisted type keeps the raw text.
    /// </summary>
    static object Parse(Param_GenericObject input, string text)
    {
        switch (input.TypeName)
        {
            case "Number": return double.Parse(text, CultureInfo.InvariantCulture);
            case "Integer": return int.Parse(text, CultureInfo.InvariantCulture);
            case "Boolean": return bool.Parse(text);
            case "Mesh":
            case "Geometry": return Grid(text);
            default: return text;
        }
    }

    static Mesh Grid(string text)
    {
        if (!text.StartsWith("grid:"))
            throw new ArgumentException($"A mesh or geometry input is written grid:NX,NY, not {text}.");
        // grid:3,2 gives size {3,2}; if the second number is missing, size[1] throws below.
        var size = text.Substring(5).Split(',').Select(int.Parse).ToArray();
        var mesh = new Mesh();
        // Vertices go row by row, (NX+1)*(NY+1) in all; grid:2,1 gives 6, with indices 0 to 2 on
        // y=0 and 3 to 5 on y=1.
        for (int y = 0; y <= size[1]; y++)
            for (int x = 0; x <= size[0]; x++)
                mesh.Vertices.Add(x, y, 0);
        for (int y = 0; y < size[1]; y++)
            for (int x = 0; x < size[0]; x++)
            {
                // For grid:2,1 and x=1, corner is 1 and the face is 1,2,5,4:
                // (1,0),(2,0),(2,1),(1,1), counter-clockwise seen from +z.
                int corner = y * (size[0] + 1) + x;
                mesh.Faces.AddFace(corner, corner + 1, corner + size[0] + 2, corner + size[0] + 1);
            }
        return mesh;
    }

    // Clicks the parameter's context menu item, which opens the file dialog.
    static void SelectFile(GH_ActiveObject parameter)
    {
        var menu = new ContextMenuStrip();
        parameter.AppendAdditionalMenuItems(menu);
        // Only the first item is clicked, so Items[0] throws if the parameter adds no menu items.
        menu.Items[0].PerformClick();
        Console.WriteLine($"{parameter.Name} ({parameter.NickName}):");
        // dynamic is needed because VolatileData lives on the generic GH_Param<T>, not on
        // GH_ActiveObject.
        foreach (var item in ((dynamic)parameter).VolatileData.AllData(true))
            Console.WriteLine("  " + item);
        PrintMessages(parameter);
    }

    static void PrintMessages(GH_ActiveObject obj)
    {
        // Errors print first, then warnings, then remarks; Blank-level messages never print.
        foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
            foreach (var message in obj.RuntimeMessages(level))
                Console.WriteLine($"{level}: {message}");
    }
}
