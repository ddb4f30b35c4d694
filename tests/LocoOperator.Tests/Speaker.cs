using System;
using System.IO;
using System.Text;

namespace LocoOperator.Tests
{
    /// <summary>
    /// Listens to the phone's speaker: the stand-in MediaPlayer prints "[speaker] play …" and
    /// "[speaker] stop …" to the console.
    /// </summary>
    internal sealed class Speaker : IDisposable
    {
        private readonly TextWriter _original = Console.Out;
        private readonly StringWriter _heard = new StringWriter();

        public Speaker()
        {
            Console.SetOut(TextWriter.Synchronized(_heard));
        }

        public string Heard => _heard.ToString();

        public void Dispose() => Console.SetOut(_original);
    }
}
