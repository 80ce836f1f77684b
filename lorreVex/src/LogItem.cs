/*
 * Holds one log entry and renders it as a local timestamp, a severity padded to ten characters,
 * "::" and the message. It then prints that line to the console in a colour chosen by severity.
 */
using System;

namespace lorreVex
{
    public enum Severity { NONE, DEBUG, INFO, WARNING, ERROR }

    public class LogItem
    {
        public Severity Severity { get; set; }
        public string Message { get; set; }
        public string ModelName { get; set; }

        public LogItem(string modelName, string _Message)
        {
            this.ModelName = modelName;
            this.Severity = Severity.NONE;
            this.Message = _Message;
        }

        public LogItem(string modelName, Severity _Severity, string _Message)
        {
            this.ModelName = modelName;
            this.Severity = _Severity;
            this.Message = _Message;
        }

        public override string ToString()
        {
            return Format.FullDateTime + " " + SeverityStr(this.Severity) + ":: " + Message;
        }

        /// <summary>
        /// The item's Severity is padded with spaces to ten characters so that messages line up:
        /// WARNING (7 letters) gets three spaces, and NONE becomes ten spaces.
        /// </summary>
        private string SeverityStr(Severity sev)
        {
            int max = 10;
            string value = "";
            string fill = " ";

            if (this.Severity == lorreVex.Severity.NONE)
            {
                for (int i = 0; i < max; i++)
                {
                    value += fill;
                }
            }
            else
            {
                int diff = max - this.Severity.ToString().Length;

                value = this.Severity.ToString();
                for (int i = 0; i < diff; i++)
                {
                    value += fill;
                }
            }

            return value;
        }

        public void WriteLine()
        {
            #region [Set Title]

            // Setting the title can throw; the message is printed and writing goes on.
            try
            {
                Console.Title = "Epaper Log Panel (" + ModelName + ")";
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }

            #endregion [Set Title]

            // ERROR prints in red and WARNING in dark yellow. Other severities keep the current
            // colour, and the colour is reset after the line.
            if (this.Severity == lorreVex.Severity.ERROR)
            {
                Console.ForegroundColor = ConsoleColor.Red;
            }

            if (this.Severity == lorreVex.Severity.WARNING)
            {
                Console.ForegroundColor = ConsoleColor.DarkYellow;
            }

            if (this.Severity == lorreVex.Severity.INFO)
            {
            }

            Console.WriteLine(ToString());

            Console.ForegroundColor = ConsoleColor.Gray;
            Console.ResetColor();
        }
    }
}
