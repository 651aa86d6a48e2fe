/*
 * Builds one process-wide StructureMap container that maps each interface of the scale station to
 * its concrete type. The rest of the program then resolves services through the container instead
 * of constructing them. The container is created on the first read of IoC.Container and reused
 * after that. Registrations marked Singleton give every consumer the same instance, and so the
 * same state, for the container's lifetime. The others are built fresh for each resolution
 * request. Two scale connection openers are added side by side, so openers for both brands are
 * registered at the same time.
 */
namespace MITEVEX.PaintScale.Ioc
{
    using StructureMap;
    using System.Net.Http;
    using API;
    using Commands;
    using Common;
    using DisplayHandlers;
    using Facade;
    using Interfaces;
    using Interfaces.Workflows;
    using Logger;
    using MenuItemsBuilder;
    using Mettler;
    using MettlerToledo;
    using Sartorius;
    using StructureMap.Graph;
    using Starter;
    using UIClient;
    using UIClient.Device;
    using UIClient.IPC;
    using UserInterface;
    using Updater;
    using WebAdapters;
    using Workflows;
    using System;
    using System.Threading;
    

    public static class IoC
    {
        /// <summary>
        /// ExecutionAndPublication makes DefaultContainer run at most once, even when several
        /// threads read Container at the same time; the other threads wait and receive the same
        /// instance. If the builder throws, Lazy caches that exception and rethrows it on every
        /// later access.
        /// </summary>
        private static readonly Lazy<Container> _containerBuilder = new Lazy<Container>(DefaultContainer, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Typed as IContainer; the first read runs the whole registration lambda below, so later
        /// reads are cheap.
        /// </summary>
        public static IContainer Container => _containerBuilder.Value;

        private static Container DefaultContainer()
        {
            return new Container(x =>
            {
                // RuntimeOptions is registered as its own concrete type and as a singleton, so
                // every consumer sees the same options object.
                x.For<RuntimeOptions>()
                    .Use<RuntimeOptions>()
                    .Singleton();

                // One shared logger instance for the whole process.
                x.For<ILogger>()
                    .Use<ScaleLogger>()
                    .Singleton();

                x.For<IFileManager>().Use<FileManager>();
                x.For<IJsonSerializerAdapter>().Use<JsonSerializerAdapter>();
                x.For<IFailedActualsLogger>().Use<FailedActualsLogger>();
                x.For<IConfiguration>().Use<Configuration>();

                // The command sender, response dispatcher and weight retriever are singletons, so
                // every consumer of these interfaces gets the same objects and whatever state they
                // hold.
                x.For<IScaleCommandSender>().Use<MettlerToledoCommandSender>().Singleton();
                x.For<IApplicationCache>().Use<ApplicationCache>().Singleton();
                x.For<IScaleResponseDispatcher>().Use<MettlerToledoResponseDispatcher>().Singleton();
                x.For<IWeightRetriever>().Use<WeightRetriever>().Singleton();
                x.For<IRetryExecutor>().Use<RetryExecutor>();
                x.For<ITareWeightSetter>().Use<TareWeightSetter>();

                // Add registers extra instances instead of replacing a default. Because
                // IConnectionOpener has two entries, a request for all openers, such as an
                // IEnumerable<IConnectionOpener> constructor argument, yields both the Mettler and
                // the Sartorius opener.
                x.For<IConnectionOpenerFactory>().Add<ConnectionOpenerFactory>();
                x.For<IConnectionOpener>().Add<MettlerConnectionOpener>();
                x.For<IConnectionOpener>().Add<SartoriusConnectionOpener>();
                
                x.For<ISartoriusWrapper>().Use<SartoriusWrapper>();
                x.For<IComPortEnumerator>().Use<ComPortEnumerator>();
                // The serial adapter is one shared instance for the whole process, while the port
                // enumerator above it is built per request.
                x.For<IScaleSerialAdapter>().Use<ScaleSerialAdapter>().Singleton();
                x.For<IRegistrationHandler>().Use<RegistrationHandler>().Singleton();

                // The menu builders and display handlers are all singletons, so each kind of menu
                // or display has a single shared object.
                x.For<IMainMenuItemsBuilder>().Use<MainMenuItemsBuilder>().Singleton();
                x.For<IUserMenuItemsBuilder>().Use<UserMenuItemsBuilder>().Singleton();
                x.For<IOrderNumberMenuItemsBuilder>().Use<OrderNumberMenuItemsBuilder>().Singleton();
                x.For<ICustomerInfoMenuItemsBuilder>().Use<CustomerInfoMenuItemsBuilder>().Singleton();
                x.For<IUserDisplayHandler>().Use<UserDisplayHandler>().Singleton();
                x.For<IOrderNumberDisplayHandler>().Use<OrderNumberDisplayHandler>().Singleton();
                x.For<ICustomerInfoDisplayHandler>().Use<CustomerInfoDisplayHandler>().Singleton();
                
                x.For<IDataRetriever>().Use<DataRetriever>();
                x.For<IBatchClient>().Use<BatchClient>();
                // Use with an object registers that exact HttpClient, which is created once when
                // this lambda runs. Every consumer therefore receives the same client even without
                // a Singleton call.
                x.For<HttpClient>().Use(new HttpClient());
                
                x.For<IBatchRetriever>().Use<BatchRetriever>().Singleton();
                x.For<IWebRequestExecutor>().Use<WebRequestExecutor>().Singleton();
                x.For<IBatchActualsRecorder>().Use<BatchActualsRecorder>().Singleton();

                x.For<IPrintWrapper>().Use<PrintWrapper>();

                x.For<IUserRetriever>().Use<UserRetriever>().Singleton();
                x.For<IOrderNumberRetriever>().Use<OrderNumberRetriever>().Singleton();
                x.For<ICustomerInfoRetriever>().Use<CustomerInfoRetriever>().Singleton();
                x.For<INoBatchesAvailableHandler>().Use<NoBatchesAvailableHandler>().Singleton();

                x.For<IScaleRegistrationFacade>().Use<ScaleRegistrationFacade>().Singleton();
                x.For<IBatchWorkflowFacade>().Use<BatchWorkflowFacade>().Singleton();

                x.For<IMettlerToledoClient>().Use<MettlerToledoClient>().Singleton();
                x.For<IUiNamedPipeServer>().Use<UiNamedPipeServer>().Singleton();
                x.For<IDesktopInterface>().Use<UiNamedPipeDevice>().Singleton();
                x.For<IScaleWebRegistration>().Use<ScaleWebRegistration>().Singleton();
                x.For<IRegistrationWorkflow>().Use<RegistrationWorkflow>();
                // Two interfaces share the name IBatchWorkflow, so both are written with their
                // namespace. This one is built per request, while Interfaces.IBatchWorkflow
                // further down is a singleton.
                x.For<Interfaces.Workflows.IBatchWorkflow>().Use<Workflows.BatchWorkflow>();

                x.For<IWorkflowDevice>().Use<WorkflowDevice>();
                x.For<IBatchWorkflowAdapter>().Use<BatchWorkflowAdapter>().Singleton();
                x.For<ICompletedBatchesQueue>().Use<CompletedBatchesQueue>().Singleton();
                x.For<IMainDisplayHandler>().Use<MainDisplayHandler>().Singleton();
                x.For<IManualModeHandler>().Use<ManualModeHandler>().Singleton();
                x.For<IBatchCommandGenerator>().Use<BatchCommandGenerator>().Singleton();
                x.For<Interfaces.IBatchWorkflow>().Use<PaintScale.BatchWorkflow>().Singleton();
                x.For<IScaleStarter>().Use<ScaleStarter>();
                // The serial port and the probe are singletons, so every consumer of ISerialPort
                // and ISerialProbe receives the same object.
                x.For<ISerialPort>().Use<MettlerToledoSerialPort>().Singleton();
                x.For<ISerialProbe>().Use<MettlerToledoSerialProbe>().Singleton();
                x.For<IScaleDeviceDetector>().Use<ScaleDeviceDetector>();
                x.For<IApplicationManager>().Use<ApplicationManager>().Singleton();
                x.For<IScaleSleepTimer>().Use<ScaleSleepTimer>().Singleton();
                x.For<IRecalcHandler>().Use<RecalcHandler>();
                x.For<IBatchEventCoordinator>().Use<BatchEventCoordinator>().Singleton();
                x.For<IIngredientAmountRectifier>().Use<IngredientAmountRectifier>();
                x.For<IConfirmationManager>().Use<ConfirmationManager>();
                x.For<IBatchValidator>().Use<BatchValidator>();

                // From here to the end every mapping is transient, so separate resolutions never
                // share these objects.
                x.For<IDisplayScrollTaskBuilder>().Use<DisplayScrollTaskBuilder>();
                x.For<IApplicationStarter>().Use<ApplicationStarter>();
                x.For<IProgramUpdater>().Use<ProgramUpdater>();
                x.For<IProgramRestarter>().Use<ProgramRestarter>();
                x.For<IUpdateUtility>().Use<UpdateUtility>();
                x.For<IScaleResetter>().Use<ScaleResetter>();
                x.For<IDelayCoordinator>().Use<DelayCoordinator>();
                x.For<IApiTokenHeaderBuilder>().Use<ApiTokenHeaderBuilder>();
                x.For<IWebRequestBuilder>().Use<WebRequestBuilder>();
                x.For<IWebRegistrationAdapter>().Use<WebRegistrationAdapter>();
                x.For<ISquirrelConfigurationManager>().Use<SquirrelConfigurationManager>();
                x.For<IUpdateManagerFactory>().Use<UpdateManagerFactory>();
                x.For<ICommandMapper>().Use<CommandMapper>();

            });
        }
    }
}
