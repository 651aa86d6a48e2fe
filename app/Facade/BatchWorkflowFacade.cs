/*
 * Relays batch workflow traffic in two directions. User events go to the registered workflow
 * adapter and then to the desktop interface. Batch commands raised by the desktop interface or an
 * adapter are re-raised on BatchCommandDispatcher with their original sender. HandleEvent blocks
 * until the application cache's AreListenersReady returns true, so the adapter is invoked only
 * after that point.
 */
using System;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Properties;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Facade;

public class BatchWorkflowFacade : IBatchWorkflowFacade, IUserEventsFacade
{
    private readonly IApplicationCache _applicationCache;
    private readonly ILogger _logger;
    private readonly IDesktopInterface _scaleUiClient;
    /// <summary>
    /// Holds only the most recently added adapter; AddAdapterAsVisitor replaces it, while command
    /// subscriptions from earlier adapters stay attached, once for each adapter however often it is added.
    /// </summary>
    private Action<IUserEvent>? _action;

    public BatchWorkflowFacade(ILogger logger, IDesktopInterface scaleUiClient, IApplicationCache applicationCache)
    {
        _logger = logger;
        _scaleUiClient = scaleUiClient;
        _applicationCache = applicationCache;
        _scaleUiClient.BatchCommandDispatcher += OnCommandReceived;
    }

    public event EventHandler<IBatchCommand>? BatchCommandDispatcher;
    
    public void HandleEvent(IUserEvent userEvent)
    {
        _logger.WriteLine(Resources.HandleBatchWorkflowEventCalled);
        // Polls every 10 ms with no timeout, so the calling thread waits until readiness is
        // reported.
        while (!_applicationCache.AreListenersReady())
        {
            Console.WriteLine("Scale Not Ready. Sleeping.");
            System.Threading.Thread.Sleep(10);
        }
        // Null before any adapter is added, in which case only the desktop interface receives the
        // event.
        _action?.Invoke(userEvent);

        _scaleUiClient.FireAndForgetEvent(userEvent);

        _logger.WriteLine(Resources.HandleBatchWorkflowEventComplete);
    }

    public void AddAdapterAsVisitor(IBatchWorkflowAdapter adapter)
    {
        adapter.BatchCommandDispatcher -= OnCommandReceived;
        adapter.BatchCommandDispatcher += OnCommandReceived;
        _action = userEvent => adapter.HandleEvent(userEvent);
    }

    private void OnCommandReceived(object? sender, IBatchCommand command)
    {
        var adapter = sender as IUserInterface;
        _logger.WriteLine(Resources.OnBatchCommandReceived, adapter?.ClientSource);
        // The sender passes through unchanged, so subscribers see the originating interface rather
        // than this facade.
        BatchCommandDispatcher?.Invoke(sender, command);
        _logger.WriteLine(Resources.OnBatchCommandComplete, adapter?.ClientSource);
    }
}
