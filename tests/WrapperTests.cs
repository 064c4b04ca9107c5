/*
 * Runs the exported wrapper calls of Module1 against a three-track MIDI file and checks their
 * integer results, where 1 means success and 0 means failure. Each test gets a new wrapper with a
 * file opened through Opened. Draw pins a track list and renders it into a BMP. The tests cover
 * telling MIDI from other files, writing the BMP, reading symbol data from the last drawing, the
 * tempo in pulses per millisecond, and a copy that outlives its original.
 */
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class WrapperTests
{
    const string MidiFile = "data/three-tracks.mid";

    static sbyte* Ansi(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);

    static C_MidiSheetWrapper* Opened(string path, out int result)
    {
        I_MidiSheetWrapper* wrapper;
        Module1.NewWrapper(&wrapper);
        // The wrapper is returned even when opening fails; the caller reads the 1 or 0 from
        // result.
        result = Module1.OpenMidiFile((C_MidiSheetWrapper*)wrapper, Ansi(path));
        return (C_MidiSheetWrapper*)wrapper;
    }

    static int Draw(C_MidiSheetWrapper* wrapper, string bmpPath, params int[] tracks)
    {
        // fixed keeps the array's address stable for the native call; the length goes separately
        // because a raw pointer carries none.
        fixed (int* trackList = tracks) {
            return Module1.OutputTrackBmp(wrapper, Ansi(bmpPath), trackList, tracks.Length);
        }
    }

    [Fact]
    public void OpenTellsMidiFromOtherFiles()
    {
        Opened(MidiFile, out int midi);
        // A file that is not MIDI must give 0 rather than throw.
        Opened("xunit.runner.json", out int other);
        Assert.Equal(1, midi);
        Assert.Equal(0, other);
    }

    [Fact]
    public void DrawWritesTheBmpAndRefusesAMissingTrack()
    {
        C_MidiSheetWrapper* wrapper = Opened(MidiFile, out _);
        string bmp = Path.GetFullPath("drawn.bmp"), missing = Path.GetFullPath("missing.bmp");
        File.Delete(bmp);
        Assert.Equal(1, Draw(wrapper, bmp, 1, 2));
        // A BMP file begins with the two bytes "BM", so reading it as text is enough for this
        // check.
        Assert.StartsWith("BM", File.ReadAllText(bmp));
        // Track 3 is out of range for a file whose tracks are 0 to 2, so drawing is refused before
        // any file is saved.
        Assert.Equal(0, Draw(wrapper, missing, 3));
        Assert.False(File.Exists(missing));
    }

    [Fact]
    public void SymbolsComeFromTheLastDrawingOnly()
    {
        C_MidiSheetWrapper* wrapper = Opened(MidiFile, out _);
        // Sentinel values show that a call made before any drawing leaves both outputs untouched.
        S_MusicSymbol* symbols = (S_MusicSymbol*)1;
        int count = -1;
        Assert.Equal(0, Module1.GetMusicSymbolData(wrapper, &symbols, &count));
        Assert.True(symbols == (S_MusicSymbol*)1 && count == -1);

        Draw(wrapper, "symbols.bmp", 1);
        Assert.Equal(1, Module1.GetMusicSymbolData(wrapper, &symbols, &count));
        Assert.Equal(3, count);
        // The x position traces the layout: margin 20 plus index 1 times spacing 30 gives 50, and
        // 12 is the note width used as the minimum width.
        Assert.Equal(new[] { 480, 1440, 50, 12 }, new[] { symbols[1].i32StartTime, symbols[1].i32EndTime, symbols[1].i32XPos, symbols[1].i32MinWidth });
        Assert.Equal(1680, symbols[2].i32EndTime);
        Module1.ReleaseMusicSymbolData(wrapper, &symbols);
        // Release clears the caller's pointer as well as the data.
        Assert.True(symbols == null);
    }

    [Fact]
    public void TempoIsPulsesPerMillisecond()
    {
        // Pulses per quarter note are divided by milliseconds per quarter note; a tempo of 600000
        // microseconds gives 600 ms, and 480 pulses over that gives 0.8. The comparison uses 10
        // decimal places.
        Assert.Equal(0.8, Module1.GetPulsesPerMsec(Opened(MidiFile, out _)), 10);
    }

    [Fact]
    public void CopyReadsTheFileAfterTheOriginalIsDestroyed()
    {
        I_MidiSheetWrapper* original = (I_MidiSheetWrapper*)Opened(MidiFile, out _);
        I_MidiSheetWrapper* copy;
        Module1.NewWrapper(&copy);
        Module1.AssignWrapper((C_MidiSheetWrapper*)copy, (C_MidiSheetWrapper*)original);
        Module1.DestroyWrapper((C_MidiSheetWrapper*)original);
        Module1.DelWrapper(&original);
        // DelWrapper nulls the pointer it is given, yet the copy must still answer from the opened
        // file.
        Assert.True(original == null);
        Assert.Equal(0.8, Module1.GetPulsesPerMsec((C_MidiSheetWrapper*)copy), 10);
    }
}
