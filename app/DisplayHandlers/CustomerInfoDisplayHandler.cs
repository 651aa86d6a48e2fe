/*
 * Shows customer-info menu entries on the scale display and lets the operator pick one with the
 * scale's keys. When the builder delivers a list, the handler attaches its key handler, shows the
 * first entry and blocks the delivering thread until Enter or Clear arrives from the dispatcher on
 * another thread. Next and Previous move through the list; Enter passes the chosen customer info
 * to the main display handler, and Clear goes back to the main display start. After that the key
 * handler is detached, so keys reach this menu only while it is open.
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
	public class CustomerInfoDisplayHandler : ICustomerInfoDisplayHandler
    {
		public event EventHandler<string> CustomerInfoSelected;        
		private ICustomerInfoMenuItemsBuilder _customerInfoMenuItemsBuilder;
        private IScaleCommandSender _commandSender;
        private IScaleResponseDispatcher _dispatcher;
        private bool _waitForCustomerInfoSelection;
        /// <summary>
        /// Navigation looks up the current item's node here, so the current item must always be an
        /// element of this list.
        /// </summary>
        private LinkedList<IMenuItem> _customerInfoMenuItems;   
        private IMenuItem _currentCustomerInfoMenuItem;
        private readonly IMainDisplayHandler _mainDisplayHandler;              
        public CustomerInfoDisplayHandler(ICustomerInfoMenuItemsBuilder customerInfoMenuItemsBuilder, IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher, IMainDisplayHandler mainDisplayHandler)
        {
			_customerInfoMenuItemsBuilder = customerInfoMenuItemsBuilder;
            _commandSender = commandSender;
            _dispatcher = dispatcher;
            _mainDisplayHandler = mainDisplayHandler;            
            _customerInfoMenuItemsBuilder.CustomerInfoMenuItemsAvailable += OnCustomerInfoMenuItemsAvailable;            
        }           
        /// <summary>
        /// The list must hold at least one entry, because its first value is read without a check.
        /// The key handler is attached before the first display, so any press made after the menu
        /// appears is delivered.
        /// </summary>
        private void OnCustomerInfoMenuItemsAvailable(object sender, LinkedList<IMenuItem> customerInfoMenuItems)
        {
            _waitForCustomerInfoSelection = true;
            SetupEvents();
            _customerInfoMenuItems = customerInfoMenuItems;
            _currentCustomerInfoMenuItem = _customerInfoMenuItems.First.Value;          
            DisplayMenu();                     
            WaitForCustomerInfoSelection();
            TearDownEvents();
        }
        private void DisplayMenu()
        {
            _commandSender.HandleMettlerCommands(CommandType.DisplayText, _currentCustomerInfoMenuItem.DisplayName);
        }
        /// <summary>
        /// Polls every 35 ms, and only the key handler clears the flag, so this returns only after
        /// Enter or Clear.
        /// </summary>
        private void WaitForCustomerInfoSelection()
        {
            while (_waitForCustomerInfoSelection)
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
        /// Any other key is ignored. Enter and Clear clear the flag so the blocked thread can
        /// detach this handler. They start the next screen on a task so this handler returns to the
        /// dispatcher at once.
        /// </summary>
        private void OnKeyPressed(object sender, ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Enter)
            {
                _waitForCustomerInfoSelection = false;
                Task.Run(() =>
                {
                    // An entry that is not a CustomerInfoBatchCount yields an empty string.
                    var selectedCustomerInfo = (_currentCustomerInfoMenuItem as CustomerInfoBatchCount) ?.CustomerInfo ?? "";
                    _mainDisplayHandler.StartDisplayForCustomerInfo(selectedCustomerInfo);
                });
            }

            if (key == ScaleKeyPress.Next || key == ScaleKeyPress.Previous)
            {
                NavigateToNextMenuItem(key);
            }

            if (key == ScaleKeyPress.Clear)
            {
                _waitForCustomerInfoSelection = false;
                Task.Run(() =>
                {
                    _mainDisplayHandler.Start();
                });
            }
        }
        /// <summary>
        /// Moves one step without wrapping. With entries A, B, C and C shown, Next keeps C and
        /// redraws it, and Previous shows B.
        /// </summary>
        private void NavigateToNextMenuItem(ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Previous)
            {
                if (_customerInfoMenuItems.Find(_currentCustomerInfoMenuItem).Previous != null)
                {
                    _currentCustomerInfoMenuItem = _customerInfoMenuItems.Find(_currentCustomerInfoMenuItem).Previous.Value;                   
                }

            }
            else if (key == ScaleKeyPress.Next)
            {
                if (_customerInfoMenuItems.Find(_currentCustomerInfoMenuItem).Next != null)                {
                    _currentCustomerInfoMenuItem = _customerInfoMenuItems.Find(_currentCustomerInfoMenuItem).Next.Value;                    
                }                
            }
            DisplayMenu();
        }       
    }
}
