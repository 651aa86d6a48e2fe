/*
 * Drives the scale's main menu loop. Start beeps, flashes a checking text and asks the batch
 * retriever, on a worker task, for batches by order number, customer info or user. When
 * MenuItemsAvailable arrives, the handler shows the first batch entry and blocks on two auto-reset
 * handles. The first wait ends on a selection, sleep or unregister; the second ends when the
 * chosen action calls SignalCommandFinishedProcessing. The handler then calls Start again unless
 * an unregister or a switch of selection mode is pending. Key presses are handled only while the
 * first wait is active.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Domain.ExtensionMethods;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MenuItemsBuilder;
using MITEVEX.PaintScale.MettlerToledo;
using MettlerToledoCommands = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.Properties;
using MITEVEX.PaintScale.WebAdapters;

namespace MITEVEX.PaintScale.DisplayHandlers;

public class MainDisplayHandler : IMainDisplayHandler
{
    private readonly IApplicationCache _applicationCache;
    private readonly IBatchRetriever _batchRetriever;
    private readonly IScaleCommandSender _commandSender;
    private readonly IScaleResponseDispatcher _dispatcher;
    private readonly IScaleSleepTimer _scaleSleepTimer;
    private readonly IMainMenuItemsBuilder _mainMenuItemsBuilder;
    private readonly IManualModeHandler _manualModeHandler;
    private readonly ILogger _logger;


    public MainDisplayHandler(IScaleResponseDispatcher dispatcher, IScaleCommandSender commandSender, IBatchRetriever batchRetriever,
        IScaleSleepTimer scaleSleepTimer, IMainMenuItemsBuilder mainMenuItemsBuilder, IManualModeHandler manualModeHandler, ILogger logger, IApplicationCache applicationCache)
    {
        _dispatcher = dispatcher;
        _commandSender = commandSender;
        _batchRetriever = batchRetriever;
        _scaleSleepTimer = scaleSleepTimer;
        _mainMenuItemsBuilder = mainMenuItemsBuilder;
        _manualModeHandler = manualModeHandler;
        _logger = logger;
        _applicationCache = applicationCache;
        // Reported not ready until the menu loop attaches its key handlers, at which point it
        // flips to true.
        _applicationCache.AmReady("mainDisplay", false);
        SetupEvents();
    }

    /// <summary>
    /// True while OnKeyPressed and OnLongKeyPressed are attached to the dispatcher, so
    /// SetupKeyPressEvent never attaches them twice.
    /// </summary>
    private bool _keyPressWatcher;

    // ReSharper disable once EventNeverSubscribedTo.Global
    // ReSharper disable once MemberCanBePrivate.Global
    public event Action? ScaleWakesUp;

    // ReSharper disable once EventNeverSubscribedTo.Global
    public event Action? EnterUserSelectionMode;
    public event Action? EnterOrderNumberSelectionMode;
    public event Action? EnterCustomerInfoSelectionMode;
    // ReSharper disable once EventNeverSubscribedTo.Global
    public event EventHandler<Batch>? BatchSelected;
    public event Action? UnRegisterScale;

    /// <summary>
    /// Null until the first MenuItemsAvailable; navigation and GetSleepingIndicator read it, so
    /// they rely on a menu having been received.
    /// </summary>
    public LinkedList<IMenuItem> MenuItems { get; private set; } = null!;

    /// <summary>
    /// These filters persist between cycles. Choosing a user clears the order number and customer
    /// info, choosing customer info clears the order number, and unregistering clears the user.
    /// </summary>
    private string _currentUser = "";
    private string _currentOrderNumber = "";
    private string _currentCustomerInfo = "";
    /// <summary>
    /// Released by a selection, sleep or unregister to end the menu wait. Auto-reset means each Set
    /// releases one WaitOne, and a Set with no waiter is kept for the next one.
    /// </summary>
    private readonly AutoResetEvent _menuSelectionWaitHandle = new AutoResetEvent(false);
    /// <summary>
    /// Released by SignalCommandFinishedProcessing once the chosen action completes, letting
    /// OnMainMenuItemsAvailable decide whether to restart.
    /// </summary>
    private readonly AutoResetEvent _waitForCommandToFinish = new AutoResetEvent(false);
    
    public void SignalCommandFinishedProcessing()
    {
        _waitForCommandToFinish.Set();
    }

    private void SetupEvents()
    {
        _batchRetriever.RetryingGetBatches += OnRetryingGetBatches;
        _batchRetriever.Unauthorized += OnUnauthorized;
        _mainMenuItemsBuilder.MenuItemsAvailable += OnMainMenuItemsAvailable;
        _scaleSleepTimer.Sleep += OnScaleSleep;
        _scaleSleepTimer.Wakeup += OnScaleWakeup;
    }


    public void Start()
    {
        _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.Beep, "");
        DisplayCheckingBatchesText();
        // Order number wins over customer info, which wins over user; for example, with both an
        // order number and a user set, only the order-number lookup runs.
        if (!string.IsNullOrWhiteSpace(_currentOrderNumber))
        {
            // The lookup runs on a thread-pool task, so Start returns right after the beep and the
            // 2-second text; results come back through the retriever's events and the menu
            // builder.
            Task.Run(() => { _batchRetriever.GetBatchesForOrderNumberEvent(_currentOrderNumber); });
            return;
        }
        if (!string.IsNullOrWhiteSpace(_currentCustomerInfo))
        {
            Task.Run(() => { _batchRetriever.GetBatchesForCustomerInfoEvent(_currentCustomerInfo); });
            return;
        }
        Task.Run(() => { _batchRetriever.GetBatchesForUserEvent(_currentUser); });
        
    }

    public void StartDisplayForUser(string user)
    {

        _currentUser = user;
        _currentOrderNumber = "";
        _currentCustomerInfo = "";
        Start();
            
    }

    public void StartDisplayForOrderNumber(string orderNumber)
    {
        _currentOrderNumber = orderNumber;
        Start();
    }

    public void StartDisplayForCustomerInfo(string customerInfo)
    {
        _currentCustomerInfo = customerInfo;
        _currentOrderNumber = "";
        Start();
    }

    public IMenuItem CurrentMenuItem { get; private set; }

    /// <summary>
    /// The flags are cleared here and may be set again by DoUnregister or a selection method while
    /// this handler is blocked; they are read after both waits.
    /// </summary>
    private void OnMainMenuItemsAvailable(object? sender, LinkedList<IMenuItem> menuItems)
    {
        _scaleInUnRegisterMode = false;
        _waitingForUserToBeSwitched = false;
        MenuItems = menuItems;
        Console.WriteLine("Batches downloaded");
        DisplayMenu(GetFirstBatchMenuItem(menuItems));
        // Blocks this thread until a key selection, sleep or unregister releases it, then waits
        // for the command to finish.
        WaitForMenuSelectionOrSleepEvent();
        WaitForCommandToFinish();
        _applicationCache.AmReady("mainDisplay",false);
        // With neither unregister nor a mode switch pending, the same filter is fetched again, for
        // example after a refresh, a wake-up or manual mode.
        if (!_scaleInUnRegisterMode && !_waitingForUserToBeSwitched)
        {
            Start();
        }
        
    }

    /// <summary>
    /// Skips leading entries that are neither Batch nor NoBatchFound and returns the first one that
    /// is.
    /// </summary>
    private static IMenuItem GetFirstBatchMenuItem(LinkedList<IMenuItem> menuItems)
    {
        var node = menuItems.First;
        while (!IsBatchMenuItem(node))
        {
            node = node.Next;
        }

        return node.Value;
    }

    private static bool IsBatchMenuItem(LinkedListNode<IMenuItem> item)
    {
        if (item.Value is Batch or NoBatchFound)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Flashes the sleep text and releases the menu wait; the loop then blocks on
    /// _waitForCommandToFinish, which OnScaleWakeup signals.
    /// </summary>
    private void OnScaleSleep()
    {
        string sleepingIndicator = GetSleepingIndicator();
        _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.BoxFlash, sleepingIndicator);
        _menuSelectionWaitHandle.Set();
    }

    private string GetSleepingIndicator()
    {
        string sleepingIndicator;
        // The third menu entry decides the text: if it is a UserSelection, the indicator names the
        // current user, or the all-users label when none is set.
        if (MenuItems.First.Next.Next.Value is UserSelection)
        {
            if (string.IsNullOrEmpty(_currentUser))
            {
                sleepingIndicator = string.Format(Resources.MultipleUsersSleepingIndicator,
                    Resources.MainMenuAllUsers);
            }
            else
            {
                sleepingIndicator = string.Format(Resources.MultipleUsersSleepingIndicator,
                    _currentUser);
            }
        }
        else
        {
            sleepingIndicator = Resources.SingleUserSleepingIndicator;
        }

        return sleepingIndicator;
    }

    private void OnScaleWakeup()
    {
        _logger.WriteLine("MainDisplayHandler: scale wakes up");
        ScaleWakesUp?.Invoke();
        // Waits one second after notifying wake-up subscribers before letting the menu loop
        // restart.
        Thread.Sleep(1000);
        SignalCommandFinishedProcessing();
    }

    private void OnRetryingGetBatches()
    {
        _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.BoxFlash,
            Resources.RetryingGetBatchesIndicator);
    }

    private void SetupKeyPressEvent()
    {
        if (_keyPressWatcher)
        {
            TearDownKeyPressEvent();
        }

        _dispatcher.KeyPressed += OnKeyPressed;
        _dispatcher.LongKeyPressed += OnLongKeyPressed;
        _keyPressWatcher = true;
    }

    private void TearDownKeyPressEvent()
    {
        _dispatcher.LongKeyPressed -= OnLongKeyPressed;
        _dispatcher.KeyPressed -= OnKeyPressed;
        _keyPressWatcher = false;
    }

    private void WaitForMenuSelectionOrSleepEvent()
    {
        SetupKeyPressEvent();
        // Marked ready only after the key handlers are attached; OnMainMenuItemsAvailable clears
        // it again after the command wait.
        _applicationCache.AmReady("mainDisplay",true);
        _menuSelectionWaitHandle.WaitOne();
        TearDownKeyPressEvent();
    }

    private void OnUnauthorized()
    {
        _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.BoxFlash,
            Resources.ScaleNotRegistered);
    }

    private void OnKeyPressed(object? sender, ScaleKeyPress key)
    {
        HandleMenuSelectionKeyPress(key);
    }

    private void HandleMenuSelectionKeyPress(ScaleKeyPress key)
    {
        if (key is ScaleKeyPress.Select or ScaleKeyPress.KeyboardSelect)
        {
            // NoBatchFound cannot be chosen, so Select on it leaves the menu waiting.
            if (CurrentMenuItem is NoBatchFound)
                return;
            HandleMenuItemSelected(CurrentMenuItem);
        }

        // Up and Down move through the list; any other short key press is ignored.
        if (key is ScaleKeyPress.DownArrow or ScaleKeyPress.UpArrow)
        {
            NavigateToNextMenuItem(key);
        }
    }

    public void HandleMenuItemSelected(IMenuItem menuItem)
    {
        // The menu wait is released before the action is dispatched, so the menu thread moves on
        // to wait for the command while the action runs.
        ActLikeMenuItemSelected();
        // OnMenuItemSelected runs up to its first await and then returns; the rest continues on
        // the thread pool.
        OnMenuItemSelected(menuItem);
    }

    public void ActLikeMenuItemSelected()
    {
        TearDownKeyPressEvent();
        _menuSelectionWaitHandle.Set();
        _scaleSleepTimer.StayAwake();
    }

    private void NavigateToNextMenuItem(ScaleKeyPress key)
    {
        if (key == ScaleKeyPress.UpArrow )
        {
            // Find compares with Equals and returns the first matching node; at either end
            // Previous or Next is null and the display stays where it is.
            if (MenuItems.Find(CurrentMenuItem)?.Previous is not null)
            {
                var next = MenuItems.Find(CurrentMenuItem)?.Previous;
                DisplayMenu(next?.Value);
            }
        }
        else if (key == ScaleKeyPress.DownArrow )
        {
            if (MenuItems.Find(CurrentMenuItem)?.Next is not null)
            {
                var next = MenuItems.Find(CurrentMenuItem)?.Next;
                DisplayMenu(next?.Value);
            }
        }
    }
    
    private void RefreshBatches()
    {
        // Refresh only pauses 250 ms and signals completion; the new fetch happens when
        // OnMainMenuItemsAvailable calls Start.
        Thread.Sleep(250);
        SignalCommandFinishedProcessing();
    }

    private void DisplayCheckingBatchesText()
    {
        string checkingForBatchesText;
        // The text names the filter Start looks up: order number first, then customer info, then
        // user, and falls back to the all-batches label.
        if (!string.IsNullOrEmpty(_currentOrderNumber))
        {
            checkingForBatchesText = string.Format(Resources.CheckingForBatches, _currentOrderNumber);
        }
        else if (!string.IsNullOrEmpty(_currentCustomerInfo))
        {
            checkingForBatchesText = string.Format(Resources.CheckingForBatches, _currentCustomerInfo);
        }
        else if (!string.IsNullOrEmpty(_currentUser))
        {
            checkingForBatchesText = string.Format(Resources.CheckingForBatches, _currentUser);
        }
        else
        {
            checkingForBatchesText = string.Format(Resources.CheckingForBatches, Resources.MainMenuAllBatches);
        }

        _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.BoxFlash,
            checkingForBatchesText);
        // Holds the text on screen for 2 seconds before Start triggers the fetch.
        Thread.Sleep(2000);
    }

    private void OnLongKeyPressed(object? sender, ScaleKeyPress key)
    {
        // Only a long Cancel press is handled, and it unregisters the scale.
        switch (key)
        {
            case ScaleKeyPress.Cancel:
                DoUnregister();
                break;
        }
    }

    private bool _scaleInUnRegisterMode;
    private bool _waitingForUserToBeSwitched;

    private void DoUnregister()
    {
        // Releases both waits so the menu loop leaves its current cycle; _scaleInUnRegisterMode,
        // set first, then keeps it from calling Start again.
        _scaleInUnRegisterMode = true;
        _menuSelectionWaitHandle.Set();
        Thread.Sleep(1000);
        SignalCommandFinishedProcessing();
        _scaleSleepTimer.StayAwake();
        // Clears only the user filter; an order number or customer info stays set.
        _currentUser = "";
        UnRegisterScale?.Invoke();
    }

    private async Task OnMenuItemSelected(IMenuItem selectedMenuItem)
    {
        // Manual mode runs synchronously and receives SignalCommandFinishedProcessing as a
        // callback, so the manual-mode handler decides when the menu loop continues.
        if (selectedMenuItem is ManualMode)
        {
            EnterManualMode();
        }
        else if (selectedMenuItem is RefreshBatch)
        {
            await Task.Run(RefreshBatches);
        }
        else if (selectedMenuItem is UserSelection)
        {
            await Task.Run(DoUserSelection);
        }
        else if (selectedMenuItem is OrderNumberSelection)
        {
            await Task.Run(DoOrderNumberSelection);
        }
        else if (selectedMenuItem is CustomerInfoSelection)
        {
            await Task.Run(DoCustomerInfoSelection);
        }
        else if (selectedMenuItem is Batch batch)
        {
            // With no BatchSelected subscriber nothing signals _waitForCommandToFinish here, so
            // the loop waits until SignalCommandFinishedProcessing is called elsewhere.
            if (BatchSelected is null)
                return;
            await Task.Run(() => { BatchSelected(this, batch); });
        }
    }

    private void EnterManualMode()
    {
        _manualModeHandler.EnterManualMode(SignalCommandFinishedProcessing);
    }
    
    private void DoUserSelection()
    {
        // The flag is set before signalling so the woken menu loop does not call Start; the
        // selection-mode event is raised afterwards.
        _waitingForUserToBeSwitched = true;
        Thread.Sleep(100);
        SignalCommandFinishedProcessing();
        EnterUserSelectionMode?.Invoke();
    }
    private void DoOrderNumberSelection()
    {
        _waitingForUserToBeSwitched = true;
        Thread.Sleep(100);
        SignalCommandFinishedProcessing();
        EnterOrderNumberSelectionMode?.Invoke();
    }
    private void DoCustomerInfoSelection()
    {
        _waitingForUserToBeSwitched = true;
        Thread.Sleep(100);
        SignalCommandFinishedProcessing();
        EnterCustomerInfoSelectionMode?.Invoke();
    }

    private void WaitForCommandToFinish()
    {
        _waitForCommandToFinish.WaitOne();
    }


    private void DisplayMenu(IMenuItem? menuItem)
    {
        // BecomeSleepy is called on every display attempt, including a null item, before the null
        // check.
        _scaleSleepTimer.BecomeSleepy();
        if (menuItem is null)
            return;
        CurrentMenuItem = menuItem;
        _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.BoxFlash,
            CurrentMenuItem.DisplayName);
    }
}
