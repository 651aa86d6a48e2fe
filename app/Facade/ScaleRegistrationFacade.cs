/*
 * Relays registration traffic between _scaleInterface and the desktop interface. User events are
 * forwarded to both, and registration commands from either side are re-raised on
 * RegistrationCommandDispatcher with the original sender. Both subscriptions are made in the
 * constructor and never removed, so both sources hold a reference to this instance.
 */
using System;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Logger;
using MITEVEX.PaintScale.Properties;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Facade;

public class ScaleRegistrationFacade :  IScaleRegistrationFacade, IUserEventsFacade
{
    private readonly IMettlerToledoClient _scaleInterface;
    private readonly ScaleLogger _logger;
    private readonly IDesktopInterface _scaleUiClient;

    public ScaleRegistrationFacade(IMettlerToledoClient scaleInterface, IDesktopInterface scaleUiClient, ScaleLogger logger)
    {
        _scaleInterface = scaleInterface;
        _scaleUiClient = scaleUiClient;
        _logger = logger;
        _scaleInterface.RegistrationCommandDispatcher += OnCommandReceived;
        _scaleUiClient.RegistrationCommandDispatcher += OnCommandReceived;
    }

    public event EventHandler<IRegistrationCommand>? RegistrationCommandDispatcher;
    
    public void HandleEvent(IUserEvent userEvent)
    {
        _logger.WriteLine(Resources.HandleRegistrationEventCalled);
        // The scale side receives the event before the desktop interface, and neither call's
        // outcome is checked.
        _scaleInterface.FireAndForgetEvent(userEvent);
        _scaleUiClient.FireAndForgetEvent(userEvent);
        _logger.WriteLine(Resources.HandleRegistrationEventComplete);
    }

    private void OnCommandReceived(object? sender, IRegistrationCommand command)
    {
        // Null when the sender is not an IUserInterface, in which case the log lines get a null
        // source.
        var adapter = sender as IUserInterface;
        _logger.WriteLine(Resources.OnRegistrationCommandReceived, adapter?.ClientSource);
        RegistrationCommandDispatcher?.Invoke(sender, command);
        _logger.WriteLine(Resources.OnRegistrationCommandComplete, adapter?.ClientSource);
    }
}
