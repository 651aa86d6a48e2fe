/*
 * The program's start: fills the runtime options from the command line (HeadlessMode, NewMettler,
 * UseFakeSartorius, Instructions=<weights>), lets the installer's events run, creates the listeners
 * that nothing else resolves and hands the main display to the retrievers that listen to it, boots
 * the station and keeps the process alive while the workflows run on their threads.
 */
namespace MITEVEX.PaintScale.Starter
{
    using System.Threading;
    using MITEVEX.PaintScale.Common;
    using MITEVEX.PaintScale.Interfaces;
    using MITEVEX.PaintScale.Ioc;
    using StructureMap;

    public static class Program
    {
        public static void Main(string[] args)
        {
            Boot(IoC.Container, args);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Boot(IContainer container, string[] args)
        {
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
            var mainDisplayHandler = container.GetInstance<IMainDisplayHandler>();
            container.GetInstance<IUserRetriever>().RegisterEventHandler(mainDisplayHandler);
            container.GetInstance<IOrderNumberRetriever>().RegisterEventHandler(mainDisplayHandler);
            container.GetInstance<ICustomerInfoRetriever>().RegisterEventHandler(mainDisplayHandler);

            container.GetInstance<IApplicationStarter>().Start();
        }
    }
}
