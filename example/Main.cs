using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

// Plays the Unity engine's part: creates the script, calls its Start once and its Update at 60
// frames a second until the process is stopped, and prints where the object is once a second.
public static class Example
{
    public static void Main()
    {
        Communicator script = new Communicator();
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(Communicator).GetMethod("Start", flags).Invoke(script, null);
        MethodInfo update = typeof(Communicator).GetMethod("Update", flags);
        Stopwatch clock = Stopwatch.StartNew();
        for (int frame = 1; ; frame++)
        {
            update.Invoke(script, null);
            if (frame % 60 == 0)
            {
                Console.WriteLine("position " + script.transform.position + " eulerAngles " + script.transform.eulerAngles);
            }
            long wait = frame * 1000L / 60 - clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep((int)wait);
            }
        }
    }
}
