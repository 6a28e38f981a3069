/*
 * Maps processor numbers to shared Processor objects and turns a set of them into an affinity bit
 * mask. Get caches one instance per number in a static list, so ToMask can match processors by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalreNex.Daemon.Windows.Bridge.Hardware.Processor
{
    public class Processor
    {
        private readonly int id;

        public Processor(int id)
        {
            this.id = id;
        }

        public int GetId()
        {
            return id;
        }
    }

    public static class Processors
    {
        private static readonly List<Processor> processors = new List<Processor>();

        public static Processor Get(int id)
        {
            Processor processor = processors.Find(cpu => cpu.GetId() == id);

            if (processor == null)
            {
                processor = new Processor(id);

                processors.Add(processor);
            }

            return processor;
        }

        /// <summary>
        /// Bit i is set when the array holds the cached processor i. With four processors and an
        /// array of Get(0) and Get(2), the mask is binary 0101, or 5. A Processor built directly
        /// with new never matches.
        /// </summary>
        public static long ToMask(Processor[] processors)
        {
            long mask = 0x00;

            for (int i = 0; i < Environment.ProcessorCount; i++)
            {
                mask |= (long)(processors.Contains(Get(i)) ? 1 : 0) << i;
            }

            return mask;
        }
    }
}
