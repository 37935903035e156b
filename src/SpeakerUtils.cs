using System.Speech.Synthesis;

namespace lanrinia
{
    /// <summary>
    /// Speaks prompts to the customer with the system voice.
    /// </summary>
    public static class SpeakerUtils
    {
        private static readonly SpeechSynthesizer synth = new SpeechSynthesizer();

        /// <summary>Speaks and returns when done.</summary>
        public static void Speak(string text)
        {
            lock (synth)
            {
                synth.Speak(text);
            }
        }

        /// <summary>Queues the text and returns at once.</summary>
        public static void SpeakAsync(string text)
        {
            synth.SpeakAsync(text);
        }
    }
}
