// Replacement of the maker's library (Maximinus): a time ruler recording named marks of each frame.
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Maximinus.DebugTools
{
    public class DebugSystem
    {
        public static readonly DebugSystem Instance = new DebugSystem();

        public TimeRuler TimeRuler = new TimeRuler();
    }

    public class TimeRuler
    {
        public class Mark
        {
            public int Bar;
            public string Name;
            public double Begin, End = -1;
        }

        // The marks of the current frame, in milliseconds from its start.
        public List<Mark> Marks = new List<Mark>();
        Stopwatch watch = new Stopwatch();

        public void StartFrame()
        {
            Marks.Clear();
            watch.Restart();
        }

        public void BeginMark(int bar, string name, Color color)
        {
            Marks.Add(new Mark { Bar = bar, Name = name, Begin = watch.Elapsed.TotalMilliseconds });
        }

        public void EndMark(int bar, string name)
        {
            Marks.FindLast(m => m.Bar == bar && m.Name == name).End = watch.Elapsed.TotalMilliseconds;
        }
    }
}
