using System;
using NAudio.Wave;

public static class AudioDecoder
{
    /// <summary>
    /// Decodes the audio file at the specified path to a WAV file.
    /// </summary>
    /// <param name="inputFilePath">
    /// The path of the audio file to decode.
    /// </param>
    /// <param name="outputWavFilePath">
    /// The destination path for the generated WAV file.
    /// </param>
    public static void DecodeAudioToWav(string inputFilePath, string outputWavFilePath)
    {
        // Only the output path is checked here. Problems with the input path surface as exceptions
        // from AudioFileReader.
        if (string.IsNullOrEmpty(outputWavFilePath))
        {
            throw new ArgumentException("Output WAV file path cannot be null or empty.", nameof(outputWavFilePath));
        }

        using (var reader = new AudioFileReader(inputFilePath))
        {
            // The output is always written as 16-bit PCM, whatever the source format.
            WaveFileWriter.CreateWaveFile16(outputWavFilePath, reader);
        }
    }
}
