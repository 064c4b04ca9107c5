// Does the native caller's part: the calls that a Visual C++ program makes on the wrapper.
using System;
using System.Linq;
using System.Runtime.InteropServices;

internal static unsafe class Program
{
    private static int Main(string[] args)
    {
        // The program needs a MIDI path, a BMP path and at least one track number. Exit code 2
        // marks wrong usage and 1 a failed step.
        if (args.Length < 3) {
            Console.Error.WriteLine("usage: mono Example.exe FILE.mid OUT.bmp TRACK...");
            return 2;
        }
        // Both paths go to the wrapper as ANSI strings in unmanaged memory and are freed at the
        // end of Main.
        sbyte* midiPath = (sbyte*)Marshal.StringToHGlobalAnsi(args[0]);
        sbyte* bmpPath = (sbyte*)Marshal.StringToHGlobalAnsi(args[1]);
        // int.Parse throws on any track argument that is not an integer.
        int[] tracks = args.Skip(2).Select(int.Parse).ToArray();
        I_MidiSheetWrapper* original;
        I_MidiSheetWrapper* copy;
        // NewWrapper fills an I_MidiSheetWrapper pointer, and the later calls take it cast to
        // C_MidiSheetWrapper*.
        Module1.NewWrapper(&original);
        var wrapper = (C_MidiSheetWrapper*)original;
        if (Module1.OpenMidiFile(wrapper, midiPath) == 0) {
            Console.Error.WriteLine($"{args[0]} is not a MIDI file that can be read");
            return 1;
        }
        // The track array is pinned so its address stays fixed during the native call.
        fixed (int* trackList = tracks) {
            if (Module1.OutputTrackBmp(wrapper, bmpPath, trackList, tracks.Length) == 0) {
                Console.Error.WriteLine($"could not draw tracks {string.Join(" ", tracks)} into {args[1]}");
                return 1;
            }
        }
        S_MusicSymbol* symbols;
        int count;
        // Symbol data is read after a successful draw; a result of 0 means no data, and nothing is
        // released then.
        if (Module1.GetMusicSymbolData(wrapper, &symbols, &count) != 0) {
            for (int i = 0; i < count; i++) {
                Console.WriteLine($"symbol {i}: start {symbols[i].i32StartTime}, end {symbols[i].i32EndTime}, x {symbols[i].i32XPos}, minimum width {symbols[i].i32MinWidth}");
            }
            // The address of the pointer is passed so the release can clear it.
            Module1.ReleaseMusicSymbolData(wrapper, &symbols);
        }
        Console.WriteLine($"pulses per millisecond: {Module1.GetPulsesPerMsec(wrapper)}");
        Console.WriteLine($"default status: {Module1.GetDefaultStatus(wrapper)}");
        // The copy gets its state through AssignWrapper before the original is destroyed and
        // deleted. It is then queried on its own to show that it does not depend on the original.
        Module1.NewWrapper(&copy);
        Module1.AssignWrapper((C_MidiSheetWrapper*)copy, wrapper);
        Module1.DestroyWrapper(wrapper);
        Module1.DelWrapper(&original);
        Console.WriteLine($"pulses per millisecond through the copy: {Module1.GetPulsesPerMsec((C_MidiSheetWrapper*)copy)}");
        Module1.DestroyWrapper((C_MidiSheetWrapper*)copy);
        Module1.DelWrapper(&copy);
        // The path strings are freed last, after every call that used them.
        Marshal.FreeHGlobal((IntPtr)midiPath);
        Marshal.FreeHGlobal((IntPtr)bmpPath);
        return 0;
    }
}
