/*
 * Holds six shared RoutedCommand instances, each created once in a static field and returned by a
 * read-only property, so every binding and caller refers to the same command object.
 * RaiseRoutedCommand fires one of them from code: it ignores a null command, asks CanExecute with
 * the given parameter and source element, and calls Execute only when that returns true.
 */
using System.Windows;
using System.Windows.Input;

namespace BelvoNor.Commands
{
    public static class ZoominCommands
    {
        static RoutedCommand _opendebugger = new RoutedCommand();
        public static RoutedCommand OpenDebugger
        {
            get { return _opendebugger; }
        }

        static RoutedCommand _addstack = new RoutedCommand();
        public static RoutedCommand AddStack
        {
            get { return _addstack; }
        }

        static RoutedCommand _showPermanentMessage = new RoutedCommand();
        public static RoutedCommand ShowPermanentMessage
        {
            get { return _showPermanentMessage; }
        }

        static RoutedCommand _chgstackvisibility = new RoutedCommand();
        public static RoutedCommand ChangeStackVisibility
        {
            get { return _chgstackvisibility; }
        }

        static RoutedCommand _closepopup = new RoutedCommand();
        public static RoutedCommand ClosePopup
        {
            get { return _closepopup; }
        }

        static RoutedCommand _closenotification = new RoutedCommand();
        public static RoutedCommand CloseNotification
        {
            get { return _closenotification; }
        }

        public static void RaiseRoutedCommand(IInputElement source, RoutedCommand cmd, object parameter)
        {
            if (null == cmd)
                return;
            // CanExecute routes from the source element; if no handler along the route enables the
            // command, it returns false and Execute is skipped.
            if (!cmd.CanExecute(parameter, source))
                return;
            cmd.Execute(parameter, source);
        }
    }
}
