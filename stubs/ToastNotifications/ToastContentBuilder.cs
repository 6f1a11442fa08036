// Stand-in for ToastContentBuilder of the Microsoft.Toolkit.Uwp.Notifications package, whose Show()
// needs the Windows notification platform. Only the members Program.cs calls; Show() writes the
// toast's texts to standard output.
using System;
using System.Collections.Generic;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastContentBuilder
    {
        private readonly List<string> textos = new List<string>();

        public ToastContentBuilder AddArgument(string key, string value)
        {
            return this;
        }

        public ToastContentBuilder AddArgument(string key, int value)
        {
            return this;
        }

        public ToastContentBuilder AddText(string text)
        {
            textos.Add(text);
            return this;
        }

        public void Show()
        {
            Console.WriteLine("[toast] " + string.Join(" | ", textos));
        }
    }
}
