// Stand-in for the Vosk speech recogniser's C# binding (its native library and models can't be had here): it takes the
// audio it is given and, hearing no words, never ends an utterance and reports empty text.
namespace Zallevel.Unity.Vosk.Lib
{
    public class Model
    {
        public Model(string modelPath) { }
    }

    public class VoskRecognizer
    {
        int maxAlternatives;

        public VoskRecognizer(Model model, float sampleRate) : this(model, sampleRate, null) { }

        public VoskRecognizer(Model model, float sampleRate, string grammar) { }

        public void SetMaxAlternatives(int maxAlternatives) => this.maxAlternatives = maxAlternatives;

        /// <summary>True when the samples end an utterance; with no words heard, none ends.</summary>
        public bool AcceptWaveform(short[] data, int len) => false;

        public string Result() => maxAlternatives > 0 ? "{\"alternatives\":[{\"confidence\":0,\"text\":\"\"}]}" : "{\"text\":\"\"}";

        public string PartialResult() => "{\"partial\":\"\"}";

        public string FinalResult() => Result();

        public void Reset() { }
    }
}
