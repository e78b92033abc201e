using System;
using System.ComponentModel;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Расширения для работы с делегатами
    /// </summary>
    public static class DelegateExtensions
    {
        /// <summary>
        /// Вызвать метод события
        /// </summary>
        /// <param name="eventHandler">Делегат, представляющий событие</param>
        /// <param name="sender">Объект, породивший событие</param>
        /// <param name="e">Данные, содержащиеся в событии</param>
        public static void InvokeEvent( this MulticastDelegate eventHandler, Object sender, EventArgs e )
        {
            eventHandler.InvokeEvent( null, sender, e );
        }

        /// <summary>
        /// Вызвать метод события
        /// </summary>
        /// <param name="eventHandler">Делегат, представляющий событие</param>
        /// <param name="syncObj">Объект синхронизации вызова делегата</param>
        /// <param name="sender">Объект, породивший событие</param>
        /// <param name="e">Данные, содержащиеся в событии</param>
        public static void InvokeEvent( this MulticastDelegate eventHandler, ISynchronizeInvoke syncObj, Object sender, EventArgs e )
        {
            if (eventHandler != null)
            {
                if (syncObj != null)
                {
                    if (syncObj.InvokeRequired)
                        syncObj.Invoke( eventHandler, new object[] { sender, e } );
                    else
                        eventHandler.DynamicInvoke( sender, e );
                }
                else
                    eventHandler.DynamicInvoke( sender, e );
            }
        }

        /// <summary>
        /// Вызвать метод события
        /// </summary>
        public static void InvokeAction(this Action action)
        {
            if (action != null)
                action.Invoke();
        }

        /// <summary>
        /// Метод invoke для Action
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="obj"></param>
        public static void InvokeAction<T>(this Action<T> action, Object obj)
        {
            if (action != null)
                action.Invoke((T)obj);
        }

        /// <summary>
        /// Вызвать метод события
        /// </summary>
        public static void InvokeDelegate( this Delegate action )
        {
            if (action != null)
                action.DynamicInvoke();
        }

    }
}
