/*
 * Lets the GUI treat one or several OutputLevels objects as a single set of levels. Every setter
 * writes the same value to each wrapped object, and the numeric getters return the arithmetic
 * mean. The boolean getters return null when the wrapped objects disagree, so a control can show a
 * mixed state. AlignContainedLevels collapses differing high and low levels onto their averages.
 */
using System.Collections.Generic;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.FrameGeneratorGui
{
    class GuiOutputLevels
    {
        /// <summary>
        /// Filled only by the constructors and not resized afterwards; the objects in it are
        /// modified in place.
        /// </summary>
        private List<OutputLevels> m_OutputLevels = new List<OutputLevels>();

        internal GuiOutputLevels(OutputLevels outputLevels)
        {
            m_OutputLevels.Add(outputLevels);
        }
        internal GuiOutputLevels(IEnumerable<OutputLevels> outputLevels)
        {
            m_OutputLevels.AddRange(outputLevels);
        }

        internal bool IsCollection { get { return (m_OutputLevels.Count > 1); } }
        /// <summary>
        /// Returns the first wrapped object even for a collection, so edits made through it reach
        /// only that one.
        /// </summary>
        internal OutputLevels OutputLevels { get { return (m_OutputLevels[0]); } }

        internal bool? Terminated
        {
            get
            {
                // Compares each later object with the first; any mismatch gives null, otherwise
                // the shared value is returned. With one object the loop does not run.
                for (int i = 1; i < m_OutputLevels.Count; i++ )
                    if (m_OutputLevels[0].Terminated != m_OutputLevels[i].Terminated)
                        return null;
                return m_OutputLevels[0].Terminated;
            }
            set
            {
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    outputLevels.Terminated = (bool)value;
            }
        }

        internal bool? HasTerminationVoltage
        {
            get
            {
                for (int i = 1; i < m_OutputLevels.Count; i++)
                    if (m_OutputLevels[0].HasTerminationVoltage != m_OutputLevels[i].HasTerminationVoltage)
                        return null;
                return m_OutputLevels[0].HasTerminationVoltage;
            }
            set
            {
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    outputLevels.HasTerminationVoltage = (bool)value;
            }
        }

        internal void SetLevels(double singleEndedHighLevel, double singleEndedLowLevel)
        {
            // Passes both levels to each object in one call instead of going through the two
            // separate setters.
            foreach (OutputLevels outputLevels in m_OutputLevels)
                outputLevels.SetLevels(singleEndedHighLevel, singleEndedLowLevel);
        }

        internal double SingleEndedHighLevel
        {
            get
            {
                // Mean over all objects: high levels of 1.0 and 0.6 give 0.8. A single object
                // returns its own value.
                double avg = 0.0;
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    avg += outputLevels.SingleEndedHighLevel;
                avg /= m_OutputLevels.Count;
                return avg;
            }
            set
            {
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    outputLevels.SingleEndedHighLevel = value;
            }
        }

        internal double SingleEndedLowLevel
        {
            get
            {
                double avg = 0.0;
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    avg += outputLevels.SingleEndedLowLevel;
                avg /= m_OutputLevels.Count;
                return avg;
            }
            set
            {
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    outputLevels.SingleEndedLowLevel = value;
            }
        }

        /// <summary>
        /// Averaged and broadcast in the same way as the single-ended levels; how the four
        /// quantities relate to each other is decided inside OutputLevels.
        /// </summary>
        internal double DifferentialAmplitude
        {
            get
            {
                double avg = 0.0;
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    avg += outputLevels.DifferentialAmplitude;
                avg /= m_OutputLevels.Count;
                return avg;
            }
            set
            {
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    outputLevels.DifferentialAmplitude = value;
            }
        }

        internal double Offset
        {
            get
            {
                double avg = 0.0;
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    avg += outputLevels.Offset;
                avg /= m_OutputLevels.Count;
                return avg;
            }
            set
            {
                foreach (OutputLevels outputLevels in m_OutputLevels)
                    outputLevels.Offset = value;
            }
        }

        // For two or more phasers, use the average single ended high and low level
        // of all phasers and set every phaser to these values.
        // For one phaser, do nothing.
        internal void AlignContainedLevels()
        {
            if (!IsCollection)
                return;
            // Both averages are read before the loop because each SetLevels call changes the
            // values they are computed from. Reading them inside the loop would give each object a
            // different target.
            double highLevel = SingleEndedHighLevel;
            double lowLevel = SingleEndedLowLevel;
            foreach (OutputLevels outputLevels in m_OutputLevels)
                outputLevels.SetLevels(highLevel, lowLevel);
        }
    }
}
