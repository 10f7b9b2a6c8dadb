/*
 * Base for commands that, once their work ends, switch the displayed page through an
 * IViewModelSwitcher to one of two views fixed at construction.
 */
using Service.windows.ui.wpf.ViewModels;
using System;
using System.Windows.Input;


namespace Service.windows.ui.wpf.Commands
{
    public abstract class ViewSwitchableCommand: ICommand
    {
        protected IViewModelSwitcher switcher;
        private ViewEnum success;
        private ViewEnum failed;

        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);
        public event EventHandler CanExecuteChanged;

        public ViewSwitchableCommand(IViewModelSwitcher switcher,ViewEnum success, ViewEnum failed)
        {
            this.switcher = switcher;
            this.success = success;
            this.failed = failed;
        }

        /// <summary>
        /// Derived commands call Success or Failed when an operation ends; each passes its stored
        /// target view to SetView.
        /// </summary>
        protected void Success()
        {
            switcher.SetView(success);
        }

        protected void Failed()
        {
            switcher.SetView(failed);
        }
    }
}
