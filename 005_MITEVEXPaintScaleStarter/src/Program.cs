/*
 * The program's start: fills the runtime options from the command line (HeadlessMode, NewMettler,
 * UseFakeSartorius, Instructions=<weights>), lets the installer's events run, creates the listeners
 * that nothing else resolves, boots the station and keeps the process alive while the workflows run
 * on their threads.
 */
namespace MITEVEX.PaintScale.Starter
{
    using System;
    using System.Threading;
    using MITEVEX.PaintScale.Common;
    using MITEVEX.PaintScale.Interfaces;
    using MITEVEX.PaintScale.Ioc;

    public static class Program
    {
        public static void Main(string[] args)
        {
            var container = IoC.Container;
            var options = container.GetInstance<RuntimeOptions>();
            foreach (var arg in args)
            {
                var option = arg.TrimStart('-').Split('=', 2);
                switch (option[0].ToLowerInvariant())
                {
                    case "headlessmode": options.HeadlessMode = true; break;
                    case "newmettler": options.NewMettler = true; break;
                    case "usefakesartorius": options.UseFakeSartorius = true; break;
                    case "instructions": options.Instructions = option.Length > 1 ? option[1] : null; break;
                }
            }

            container.GetInstance<ISquirrelConfigurationManager>().Configure(container.GetInstance<IApplicationCache>().AutoUpdateUrl);

            container.GetInstance<IBatchWorkflow>();
            container.GetInstance<DisplayHandlers.IUserDisplayHandler>();
            container.GetInstance<DisplayHandlers.IOrderNumberDisplayHandler>();
            container.GetInstance<DisplayHandlers.ICustomerInfoDisplayHandler>();
            container.GetInstance<IRegistrationHandler>();

            container.GetInstance<IApplicationStarter>().Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
