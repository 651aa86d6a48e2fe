/*
 * Prints a PDF by writing the bytes to the given file and launching it with the shell's print
 * verb. After a fixed delay it closes the launched application, or kills it.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MITEVEX.PaintScale
{
    public class PrintWrapper : IPrintWrapper
    {
        public void Print(string fileName, byte[] content)
        {
            // Overwrites any existing file at that path.
            File.WriteAllBytes(fileName, content);

            var pdfPrintProcess = new Process()
            {
                EnableRaisingEvents = true,
                StartInfo = new ProcessStartInfo()
                {
                    UseShellExecute = true,
                    Verb = "print",
                    FileName = fileName,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            pdfPrintProcess.Exited += (sender, args) => { DeleteFile(fileName); pdfPrintProcess.Dispose(); };
            pdfPrintProcess.Start();
            pdfPrintProcess.WaitForInputIdle();
            // Gives the handling application three seconds to send the job before it is closed.
            Thread.Sleep(3000);
            // If the main window cannot be asked to close, the process is killed instead.
            if (false == pdfPrintProcess.CloseMainWindow())
            {
                pdfPrintProcess.Kill();
            }
        }

        private void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
    }
}
