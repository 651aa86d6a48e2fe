/*
 * Lists users on the scale display and lets the operator choose one. A builder event hands over
 * the menu entries. The handler hooks key presses, displays the first user and keeps the calling
 * thread in a sleep loop until a key ends the selection. Enter starts the main display for the
 * shown user, Clear restarts the main display, and Next or Previous browse the list. The key hook
 * is removed once the loop exits.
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
	public class UserDisplayHandler : IUserDisplayHandler
    {
        public event EventHandler<string> UserSelected;
        private IUserMenuItemsBuilder _userMenuItemsBuilder;
        private IScaleCommandSender _commandSender;
        private IScaleResponseDispatcher _dispatcher;
        private bool _waitForUserSelection;
        /// <summary>
        /// The delivered user entries; the current entry is located in this list on every
        /// navigation step.
        /// </summary>
        private LinkedList<IMenuItem> _userMenuItems;   
        private IMenuItem _currentUserMenuItem;
        private readonly IMainDisplayHandler _mainDisplayHandler;              
        public UserDisplayHandler(IUserMenuItemsBuilder userMenuItemsBuilder, IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher,
            IMainDisplayHandler mainDisplayHandler)
        {
            _userMenuItemsBuilder = userMenuItemsBuilder;
            _commandSender = commandSender;
            _dispatcher = dispatcher;           
            _mainDisplayHandler = mainDisplayHandler;           
            _userMenuItemsBuilder.UserMenuItemsAvailable += OnUserMenuItemsAvailable;            
        }           
        /// <summary>
        /// The list needs at least one entry, as its first value is taken unchecked. Hooking keys
        /// before displaying ensures presses made while the first user is shown are received.
        /// </summary>
        private void OnUserMenuItemsAvailable(object sender, LinkedList<IMenuItem> userMenuItems)
        {
            _waitForUserSelection = true;
            SetupEvents();
            _userMenuItems = userMenuItems;
            _currentUserMenuItem = _userMenuItems.First.Value;          
            DisplayMenu();                     
            WaitForUserSelection();
            TearDownEvents();
        }
        private void DisplayMenu()
        {
            _commandSender.HandleMettlerCommands(CommandType.DisplayText, _currentUserMenuItem.DisplayName);
        }
        /// <summary>
        /// The flag is set before the key handler is attached and cleared only by Enter or Clear in
        /// the key handler; the thread re-checks it every 35 ms.
        /// </summary>
        private void WaitForUserSelection()
        {
            while (_waitForUserSelection)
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
        /// Clearing the flag lets the waiting thread remove this handler. The follow-up screen runs
        /// on a task so the key event returns immediately.
        /// </summary>
        private void OnKeyPressed(object sender, ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Enter)
            {
                _waitForUserSelection = false;
                Task.Run(() =>
                {
                    // A non-UserBatchCount entry gives an empty user name.
                    var selectedUser = (_currentUserMenuItem as UserBatchCount) ?.UserName ?? "";
                    _mainDisplayHandler.StartDisplayForUser(selectedUser);
                });
            }

            if (key == ScaleKeyPress.Next || key == ScaleKeyPress.Previous)
            {
                NavigateToNextMenuItem(key);
            }

            if (key == ScaleKeyPress.Clear)
            {
                // back
                _waitForUserSelection = false;
                Task.Run(() =>
                {
                    _mainDisplayHandler.Start();
                });
            }
        }
        /// <summary>
        /// Does not wrap: at the first user Previous stays put, at the last Next stays put, and the
        /// shown entry is redrawn in every case.
        /// </summary>
        private void NavigateToNextMenuItem(ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Previous)
            {
                if (_userMenuItems.Find(_currentUserMenuItem).Previous != null)
                {
                    _currentUserMenuItem = _userMenuItems.Find(_currentUserMenuItem).Previous.Value;                   
                }

            }
            else if (key == ScaleKeyPress.Next)
            {
                if (_userMenuItems.Find(_currentUserMenuItem).Next != null)                {
                    _currentUserMenuItem = _userMenuItems.Find(_currentUserMenuItem).Next.Value;                    
                }                
            }
            DisplayMenu();
        }       
    }
}
