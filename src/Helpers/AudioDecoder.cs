using System;

public static class AudioDecoder
{
    /// <summary>
    /// Decodes the audio file at the specified path to a WAV file.
    /// </summary>
    /// <param name="outputWavFilePath">
    /// The destination path for the generated WAV file.
    /// </param>
    public static void DecodeAudioToWav(string outputWavFilePath)
    {
        if (string.IsNullOrEmpty(outputWavFilePath))
        {
            throw new ArgumentException("Output WAV file path cannot be null or empty.", nameof(outputWavFilePath));
        }

        throw new PlatformNotSupportedException("Audio decoding to WAV is not implemented for Windows in this example.");
    }
}
