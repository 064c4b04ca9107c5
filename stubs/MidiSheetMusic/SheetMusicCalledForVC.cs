// Stand-in for the sheet-music library (namespace MidiSheetMusic) that the wrapper drives: a renderer
// that no registry serves. This plain replacement holds only the members that the wrapper calls. It
// reads the MIDI file for real through NAudio.Midi and draws the notes of the chosen tracks plainly with
// System.Drawing: one symbol for each distinct start time, laid out left to right.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using NAudio.Midi;

namespace MidiSheetMusic
{
    public struct SMusicSymbol
    {
        public int i32StartTime;
        public int i32EndTime;
        public int i32XPos;
        public int i32MinWidth;
    }

    public class SheetMusicCalledForVC
    {
        const int Margin = 20, SymbolSpacing = 30, NoteWidth = 12, NoteHeight = 8, PixelsPerSemitone = 2;

        MidiFile file;
        List<SMusicSymbol> drawnSymbols;

        public bool OpenMidiFile(string path)
        {
            try {
                file = new MidiFile(path, false);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>Pulses per quarter note over the milliseconds per quarter note of the first tempo.</summary>
        public double GetPulsesPerMsec()
        {
            TempoEvent tempo = file.Events.SelectMany(track => track).OfType<TempoEvent>()
                .OrderBy(e => e.AbsoluteTime).FirstOrDefault();
            int microsecondsPerQuarterNote = tempo?.MicrosecondsPerQuarterNote ?? 500000;
            return file.DeltaTicksPerQuarterNote / (microsecondsPerQuarterNote / 1000.0);
        }

        public bool OutputTrackBmp(string path, List<int> tracks)
        {
            if (file == null || tracks.Count == 0 || tracks.Any(track => track < 0 || track >= file.Tracks)) {
                return false;
            }
            var chords = tracks.SelectMany(track => file.Events[track]).Where(MidiEvent.IsNoteOn).Cast<NoteOnEvent>()
                .GroupBy(note => note.AbsoluteTime).OrderBy(chord => chord.Key).ToList();
            var symbols = new List<SMusicSymbol>();
            using (var bitmap = new Bitmap(2 * Margin + Math.Max(1, chords.Count) * SymbolSpacing, 2 * Margin + 128 * PixelsPerSemitone))
            using (Graphics graphics = Graphics.FromImage(bitmap)) {
                graphics.Clear(Color.White);
                foreach (var chord in chords) {
                    int x = Margin + symbols.Count * SymbolSpacing;
                    foreach (NoteOnEvent note in chord) {
                        int y = Margin + (127 - note.NoteNumber) * PixelsPerSemitone - NoteHeight / 2;
                        graphics.FillEllipse(Brushes.Black, x, y, NoteWidth, NoteHeight);
                    }
                    symbols.Add(new SMusicSymbol {
                        i32StartTime = (int)chord.Key,
                        i32EndTime = (int)chord.Max(note => note.OffEvent?.AbsoluteTime ?? note.AbsoluteTime),
                        i32XPos = x,
                        i32MinWidth = NoteWidth,
                    });
                }
                bitmap.Save(path, ImageFormat.Bmp);
            }
            drawnSymbols = symbols;
            return true;
        }

        /// <summary>Adds the symbols of the last drawing; false while nothing has been drawn.</summary>
        public bool GetMusicSymbolData(ref List<SMusicSymbol> symbols)
        {
            if (drawnSymbols == null) {
                return false;
            }
            symbols.AddRange(drawnSymbols);
            return true;
        }
    }
}
