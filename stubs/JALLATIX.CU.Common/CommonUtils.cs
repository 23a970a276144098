// Stand-in for the client's UI library, utility part (JALLATIX.CU.Common.Utils): dialogs, loading state and the logged-in session.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Server;

namespace JALLATIX.CU.Common.Utils
{
    /// <summary>
    /// Message boxes: shown on Windows; elsewhere only logged. A question takes Answer when it is
    /// set, else the user's answer (no on a machine without WPF).
    /// </summary>
    public static class MessageBoxDialog
    {
        public static bool? Answer { get; set; }

        public static string LastMessage { get; private set; }

        public static bool AskConfirmOrCancelQuestion(string message, string caption, object owner = null)
        {
            LastMessage = message;
            LogService.Info("Question: " + message);
            if (Answer.HasValue)
            {
                return Answer.Value;
            }
            return IsWindows && Show(message, caption, true, false);
        }

        public static void ShowMessage(string message, string caption, bool isError = false, object owner = null)
        {
            LastMessage = message;
            LogService.Info("Message: " + message);
            if (IsWindows)
            {
                Show(message, caption, false, isError);
            }
        }

        public static void ShowIVSException(IVSException ex, string caption = null, object owner = null)
        {
            ShowMessage(ex.Message, caption ?? ResourcesService.FindLanguageResource("Hint"), true);
        }

        public static void ShowWarning(string message)
        {
            ShowMessage(message, ResourcesService.FindLanguageResource("Hint"), true);
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Show(string message, string caption, bool isQuestion, bool isError)
        {
            Func<bool> show = () => MessageBox.Show(message, caption ?? string.Empty, isQuestion ? MessageBoxButton.OKCancel : MessageBoxButton.OK,
                isQuestion ? MessageBoxImage.Question : isError ? MessageBoxImage.Error : MessageBoxImage.Information) == MessageBoxResult.OK;
            var application = Application.Current;
            return application == null ? show() : application.Dispatcher.Invoke(show);
        }
    }

    public static class PopMsgUtils
    {
        public static void ShowPopInfoMsg(string message)
        {
            MessageBoxDialog.ShowMessage(message, ResourcesService.FindLanguageResource("Hint"));
        }

        public static void ShowPopExceptionMsg(IVSException ex)
        {
            MessageBoxDialog.ShowIVSException(ex);
        }
    }

    /// <summary>
    /// Disables the element and shows a wait cursor while work runs.
    /// </summary>
    public static class LoadingUtils
    {
        /// <summary>
        /// Runs the work on the element's thread once the wait state is shown.
        /// </summary>
        public static void ShowLoadingAdornerAuto(FrameworkElement element, Action work)
        {
            ShowLoadingAdornerManual(element, true);
            element.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    LogService.Error(ex);
                }
                ShowLoadingAdornerManual(element, false);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Runs the work in the background, then the callback on the application's thread when
        /// the work returns true.
        /// </summary>
        public static void ShowLoadingAdornerAuto(FrameworkElement element, Func<bool> work, Action callback)
        {
            ShowLoadingAdornerManual(element, true);
            Task.Factory.StartNew(work).ContinueWith(task =>
            {
                ShowLoadingAdornerManual(element, false);
                if (task.Exception != null)
                {
                    LogService.Error(task.Exception);
                }
                else if (task.Result && callback != null)
                {
                    SingletonObj.AppDispatcher.Invoke(callback);
                }
            });
        }

        public static void ShowLoadingAdornerManual(FrameworkElement element, bool show)
        {
            if (element == null)
            {
                return;
            }
            element.Dispatcher.Invoke(() =>
            {
                element.IsEnabled = !show;
                Mouse.OverrideCursor = show ? Cursors.Wait : null;
            });
        }
    }

    /// <summary>
    /// The logged-in session, read from the platform server stand-in.
    /// </summary>
    public static class SingletonObj
    {
        public static Dispatcher AppDispatcher
        {
            get { return Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher; }
        }

        public static ServerUser LoginInfo
        {
            get { return PlatformServer.Store.User; }
        }

        public static List<string> LoginUserOperationCode
        {
            get { return PlatformServer.Store.User.OperationCodes; }
        }

        public static string LoginDomainCode
        {
            get { return PlatformServer.Store.User.DomainCode; }
        }
    }

    public static class ResourceUtils
    {
        public static string GetHintCaption()
        {
            return ResourcesService.FindLanguageResource("Hint");
        }
    }

    public static class Utils
    {
        public static void InvalidateRequerySuggested()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Refuses new playback while the client uses more than 2 GB of memory.
    /// </summary>
    public static class ProcessProtectWrapper
    {
        public static bool IsNotOverLoad()
        {
            return Environment.WorkingSet < (2L << 30);
        }
    }
}
