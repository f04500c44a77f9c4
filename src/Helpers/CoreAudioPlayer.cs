/*
 * Plays an audio file through NAudio, either whole or from a start time, and holds at most one
 * reader and output device at a time. Play and PlaySegment each call Stop first. Stop releases the
 * timer, output device and reader under a shared lock, so starting new playback always ends the
 * previous one.
 */
using System;
using System.IO;
using NAudio.Wave;
using System.Timers;

public class CoreAudioPlayer : IDisposable
{
    private WaveOutEvent _waveOut;
    private AudioFileReader _audioFileReader;
    private System.Timers.Timer _stopTimer;
    private readonly object _lock = new object();

    public void Play(string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
            throw new ArgumentException("File path cannot be null or empty.", nameof(filePath));

        if (!File.Exists(filePath))
            throw new FileNotFoundException("The audio file was not found: " + filePath);

        Stop();

        try
        {
            _audioFileReader = new AudioFileReader(filePath);
            _waveOut = new WaveOutEvent();
            _waveOut.Init(_audioFileReader);
            _waveOut.Play();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error playing audio file: {ex.Message}");
            // Dispose calls Stop, which releases whatever was created before the failure, and the
            // exception is then rethrown to the caller.
            Dispose();
            throw;
        }
    }

    public void PlaySegment(string filePath, double startTime, double duration)
    {
        if (string.IsNullOrEmpty(filePath))
            throw new ArgumentException("File path cannot be null or empty.", nameof(filePath));

        if (!File.Exists(filePath))
            throw new FileNotFoundException("The audio file was not found: " + filePath);

        Stop();

        try
        {
            _audioFileReader = new AudioFileReader(filePath);
            // Setting the position before Init and Play makes playback begin at startTime.
            _audioFileReader.CurrentTime = TimeSpan.FromSeconds(startTime);
            _waveOut = new WaveOutEvent();
            _waveOut.Init(_audioFileReader);
            _waveOut.Play();

            // A duration of zero or less plays to the end of the file.
            if (duration > 0)
            {
                // The duration is in seconds and the timer takes milliseconds, so 2.5 s becomes
                // 2500 ms. Stop disposes this timer and clears the field, so the check in the
                // handler ignores any later firing.
                var stopTimer = _stopTimer = new System.Timers.Timer(duration * 1000);
                stopTimer.Elapsed += (s, e) =>
                {
                    lock (_lock)
                        if (_stopTimer == stopTimer) // else a later Play, PlaySegment or Stop has already ended this segment
                            Stop();
                };
                stopTimer.Start();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error playing audio segment: {ex.Message}");
            Dispose();
            throw;
        }
    }

    public void Stop()
    {
        // The timer handler takes this lock before calling Stop, and because C# locks are
        // re-entrant, that nested call does not block.
        lock (_lock)
        {
            if (_stopTimer != null)
            {
                _stopTimer.Dispose();
                _stopTimer = null;
            }

            if (_waveOut != null)
            {
                _waveOut.Stop();
                _waveOut.Dispose();
                _waveOut = null;
            }

            if (_audioFileReader != null)
            {
                _audioFileReader.Dispose();
                _audioFileReader = null;
            }
        }
    }

    public void Dispose()
    {
        Stop();
    }
}
