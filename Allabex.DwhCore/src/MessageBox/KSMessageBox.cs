/*
 * Static entry points that build and show modal dialogs. Every overload that takes only a message
 * builds a KSMessageBoxForm from a message, an optional caption suffix, an icon and a set of
 * buttons, then shows it modally and returns the DialogResult of the clicked button. The overloads
 * with an exception build a KSExMessageBoxForm instead and pass it the address stored in
 * EmailAdress. Overloads without an owner always appear in the taskbar; the owner-taking ones
 * appear there only when the owner is null. Captions always start with Application.ProductName.
 */
namespace Allabex.DwhCore.MessageBox
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Окно сообщения
    /// </summary>
    public static class KSMessageBox
    {
        /// <summary>
        /// Shared by every error dialog built here; it is empty until a caller assigns it, and any
        /// later change applies to all later exception dialogs.
        /// </summary>
        private static string emailAdress = "";

        /// <summary>
        /// Адрес электронной почты для сообщений об ошибках
        /// </summary>
        public static string EmailAdress {
            get { 
                return emailAdress;
            }
            set {
                emailAdress = value;
            }
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <returns></returns>
        public static DialogResult Show(string message)
        {
            var mb =new KSMessageBoxForm
                         {
                              Owner = null, ShowInTaskbar = true, 
                              message = message, Caption = Application.ProductName + " ", 
                              msgIcon = MessageBoxIcon.None, buttons = MessageBoxButtons.OK
                         };
            // Without an explicit owner, ShowDialog uses the currently active window as the owner.
            // Enter maps to OK through the form's AcceptButton.
            return mb.ShowDialog();
        }

        /// <summary>
        /// Error dialog for an exception alone: only the exception and the e-mail address are set,
        /// so the form keeps its own taskbar setting and message text.
        /// </summary>
        public static DialogResult Show(Exception ex, IWin32Window owner)
        {
            var df=new KSExMessageBoxForm()
                {
                    Except = ex,
                    EmailTo=EmailAdress,
                };
            // The owner is passed straight to ShowDialog, so the dialog stays modal to that
            // window.
            return df.ShowDialog(owner);
        }

        /// <summary>
        /// Показывает стандартную форму с ошибкой и предоставляет
        /// возможность переслать письмо на разработчику.
        /// </summary>
        public static DialogResult Show(string message, Exception ex, IWin32Window owner)
        {
            var df = new KSExMessageBoxForm()
            {
                ShowInTaskbar = owner==null,
                Message = message,
                Except = ex,
                EmailTo = EmailAdress,
            };
            return df.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="caption">Часть названия</param>
        /// <returns>возврат</returns>
        public static DialogResult Show(string message, string caption)
        {
            var mb = new KSMessageBoxForm
                         {
                             Owner = null, ShowInTaskbar = true, 
                             message = message, Caption = Application.ProductName + " " + caption,
                             msgIcon = MessageBoxIcon.None, buttons = MessageBoxButtons.OK
                         };
            return mb.ShowDialog();
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="icon">Иконка</param>
        /// <returns></returns>
        public static DialogResult Show(string message, MessageBoxIcon icon)
        {
            var mb = new KSMessageBoxForm
                         {
                             Owner = null, ShowInTaskbar = true, 
                             message = message, Caption = Application.ProductName + " ", 
                             msgIcon = icon, buttons = MessageBoxButtons.OK
                         };
            return mb.ShowDialog();
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="caption">Часть названия</param>
        /// <param name="icon">Иконка</param>
        /// <returns></returns>
        public static DialogResult Show(string message, string caption, MessageBoxIcon icon)
        {
            var mb = new KSMessageBoxForm
                         {
                             Owner = null, ShowInTaskbar = true, 
                             message = message, Caption = Application.ProductName + ": " + caption, 
                             msgIcon = icon, buttons = MessageBoxButtons.OK
                         };
            return mb.ShowDialog();
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="buttons">Кнопки</param>
        /// <returns></returns>
        public static DialogResult Show(string message, MessageBoxButtons buttons)
        {
            var mb = new KSMessageBoxForm
                         {
                             Owner = null, ShowInTaskbar = true, 
                             message = message, Caption = Application.ProductName + " ", 
                             msgIcon = MessageBoxIcon.None, buttons = buttons
                         };
            return mb.ShowDialog();
        }
        
        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщние</param>
        /// <param name="caption">Часть названия</param>
        /// <param name="buttons">Кнопки</param>
        /// <returns></returns>
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons)
        {
            var mb = new KSMessageBoxForm
                         {
                             Owner = null, ShowInTaskbar = true, 
                             message = message, Caption = Application.ProductName + ": " + caption, 
                             msgIcon = MessageBoxIcon.None, buttons = buttons
                         };
            return mb.ShowDialog();
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="icon">Иконка</param>
        /// <param name="buttons">Кнопки</param>
        /// <returns></returns>
        public static DialogResult Show(string message, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            var mb = new KSMessageBoxForm
                         {
                             Owner = null, ShowInTaskbar = true, 
                             message = message, Caption = Application.ProductName + " ", 
                             msgIcon = icon, buttons = buttons
                         };
            return mb.ShowDialog();
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="caption">Часть названия</param>
        /// <param name="buttons">Кнопки</param>
        /// <param name="icon">Иконка</param>
        /// <returns></returns>
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var mb = new KSMessageBoxForm
                         {
                             Owner = null, ShowInTaskbar = true, 
                             msgIcon = icon, buttons = buttons, 
                             message = message, Caption = Application.ProductName + ": " + caption
                         };
            return mb.ShowDialog();
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message)
        {
            var mb = new KSMessageBoxForm
                         {
                             ShowInTaskbar = owner == null, 
                             message = message, Caption = Application.ProductName + " ", 
                             msgIcon = MessageBoxIcon.None, buttons = MessageBoxButtons.OK
                         };
            // If owner is null, ShowDialog falls back to the active window, just as the ownerless
            // overloads do.
            return mb.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <param name="caption">Часть заголовка</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message, string caption)
        {
            var mb = new KSMessageBoxForm
                         {
                             ShowInTaskbar = owner == null, message = message, 
                             Caption = Application.ProductName + ": " + caption, msgIcon = MessageBoxIcon.None, 
                             buttons = MessageBoxButtons.OK
                         };
            return mb.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <param name="icon">Иконка</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message, MessageBoxIcon icon)
        {
            var mb = new KSMessageBoxForm
                         {
                             ShowInTaskbar = owner == null, 
                             message = message, Caption = Application.ProductName + " ", 
                             msgIcon = icon, buttons = MessageBoxButtons.OK
                         };
            return mb.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <param name="caption">Часть</param>
        /// <param name="icon">Иконка</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxIcon icon)
        {
            var mb = new KSMessageBoxForm
                         {
                             ShowInTaskbar = owner == null, message = message, 
                             Caption = Application.ProductName + ": " + caption, msgIcon = icon, 
                             buttons = MessageBoxButtons.OK
                         };
            return mb.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <param name="buttons">кнопки</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message, MessageBoxButtons buttons)
        {
            var mb = new KSMessageBoxForm
                         {
                             ShowInTaskbar = owner == null, message = message, 
                             Caption = Application.ProductName + " ", msgIcon = MessageBoxIcon.None, 
                             buttons = buttons
                         };
            return mb.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <param name="caption">Часть</param>
        /// <param name="buttons">Кнопки</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons)
        {
            var mb = new KSMessageBoxForm
                         {
                             ShowInTaskbar = owner == null, message = message, 
                             Caption = Application.ProductName + ": " + caption, msgIcon = MessageBoxIcon.None, 
                             buttons = buttons
                         };
            return mb.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <param name="icon">Иконка</param>
        /// <param name="buttons">Кнопки</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            var mb = new KSMessageBoxForm
                         {
                             ShowInTaskbar = owner == null, 
                             message = message, Caption = Application.ProductName + " ", 
                             msgIcon = icon, buttons = buttons
                         };
            return mb.ShowDialog(owner);
        }

        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="owner">контейнер, источник сообщения</param>
        /// <param name="message">сообщение</param>
        /// <param name="caption">Часть</param>
        /// <param name="buttons">Кнопки</param>
        /// <param name="icon">Иконка</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var mb = new KSMessageBoxForm
            {
                ShowInTaskbar = owner == null, msgIcon = icon, buttons = buttons, 
                message = message, Caption = Application.ProductName + ": " + caption
            };
            return mb.ShowDialog(owner);
        }
    }
}
