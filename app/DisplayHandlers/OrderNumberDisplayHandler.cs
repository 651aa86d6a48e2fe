/*
 * Shows order-number menu entries on the scale display and waits for the operator's choice. The
 * builder's event supplies the list. The handler then listens for key presses, displays the first
 * entry and holds the delivering thread in a polling loop. Next and Previous step through entries;
 * Enter or Clear ends the loop and starts the matching main display on a background task. The key
 * subscription is removed as soon as the loop ends, so it lasts only as long as one menu session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MenuItemsBuilder;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale.DisplayHandlers
{
	public class OrderNumberDisplayHandler : IOrderNumberDisplayHandler
    {            
        public event EventHandler<string> OrderNumberSelected;

        private IOrderNumberMenuItemsBuilder _orderNumberMenuItemsBuilder;
        private IScaleCommandSender _commandSender;
        private IScaleResponseDispatcher _dispatcher;
        private bool _waitForOrderNumberSelection;
        /// <summary>
        /// Holds the order-number entries for the current session; the displayed entry is always
        /// one of its nodes.
        /// </summary>
        private LinkedList<IMenuItem> _orderNumberMenuItems;   
        private IMenuItem _currentOrderNumberMenuItem;       
        private readonly IMainDisplayHandler _mainDisplayHandler;              
        public OrderNumberDisplayHandler(IOrderNumberMenuItemsBuilder orderNumberMenuItemsBuilder, IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher,
            IMainDisplayHandler mainDisplayHandler)
        {
            _orderNumberMenuItemsBuilder = orderNumberMenuItemsBuilder;
            _commandSender = commandSender;
            _dispatcher = dispatcher;           
            _mainDisplayHandler = mainDisplayHandler;           
            _orderNumberMenuItemsBuilder.OrderNumberMenuItemsAvailable += OnOrderNumberMenuItemsAvailable;            
        }           
        /// <summary>
        /// Reads the first entry directly, so the delivered list must not be empty. Subscribing
        /// before the first display lets a key pressed right after the menu appears reach this
        /// handler.
        /// </summary>
        private void OnOrderNumberMenuItemsAvailable(object sender, LinkedList<IMenuItem> orderNumberMenuItems)
        {
            _waitForOrderNumberSelection = true;
            SetupEvents();
            _orderNumberMenuItems = orderNumberMenuItems;
            _currentOrderNumberMenuItem = _orderNumberMenuItems.First.Value;          
            DisplayMenu();                     
            WaitForOrderNumberSelection();
            TearDownEvents();
        }
        private void DisplayMenu()
        {
            _commandSender.HandleMettlerCommands(CommandType.DisplayText, _currentOrderNumberMenuItem.DisplayName);
        }
        /// <summary>
        /// Sleeps in 35 ms steps until the key handler clears the flag on Enter or Clear; no other
        /// path ends the loop.
        /// </summary>
        private void WaitForOrderNumberSelection()
        {
            while (_waitForOrderNumberSelection)
            {
                Thread.Sleep(35);
            }
        }       
        private void SetupEvents()
        {
            _dispatcher.KeyPressed += OnKeyPressed;            
        }

        private void TearDownEvents()
        {
            _dispatcher.KeyPressed -= OnKeyPressed;            
        }
        /// <summary>
        /// The flag is cleared first so the waiting thread can unsubscribe. Starting the main
        /// display on a task frees the dispatcher's thread to carry on delivering keys. Keys other
        /// than the four handled here do nothing.
        /// </summary>
        private void OnKeyPressed(object sender, ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Enter)
            {
                _waitForOrderNumberSelection = false;
                Task.Run(() =>
                {
                    // If the entry is not an OrderNumberBatchCount, an empty order number is
                    // passed on.
                    var selectedOrderNumber = (_currentOrderNumberMenuItem as OrderNumberBatchCount)?.OrderNumber ?? "";
                    _mainDisplayHandler.StartDisplayForOrderNumber(selectedOrderNumber);
                });
            }

            if (key == ScaleKeyPress.Next || key == ScaleKeyPress.Previous)
            {
                NavigateToNextMenuItem(key);
            }

            if (key == ScaleKeyPress.Clear)
            {
                // back
                _waitForOrderNumberSelection = false;
                Task.Run(() =>
                {
                    _mainDisplayHandler.Start();
                });
            }
        }
        /// <summary>
        /// Stops at either end instead of wrapping, but always redisplays. For entries 1, 2, 3 with
        /// 1 shown, Previous shows 1 again and Next shows 2.
        /// </summary>
        private void NavigateToNextMenuItem(ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Previous)
            {
                if (_orderNumberMenuItems.Find(_currentOrderNumberMenuItem).Previous != null)
                {
                    _currentOrderNumberMenuItem = _orderNumberMenuItems.Find(_currentOrderNumberMenuItem).Previous.Value;                   
                }

            }
            else if (key == ScaleKeyPress.Next)
            {
                if (_orderNumberMenuItems.Find(_currentOrderNumberMenuItem).Next != null)                {
                    _currentOrderNumberMenuItem = _orderNumberMenuItems.Find(_currentOrderNumberMenuItem).Next.Value;                    
                }                
            }
            DisplayMenu();
        }       
    }
}
