using System;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core.Communication.Events;

namespace UI.Core.Interfaces
{
    /// <summary>
    /// A view model filled from a configuration. Notify hands a notification to the program.
    /// </summary>
    public abstract class ViewModelAbstract<TConfiguration, TModel> : Model
    {
        public event EventHandler<NotificationEventArgs> Notification;

        public abstract TModel Model { get; set; }

        /// <summary>
        /// Call before the view is bound.
        /// </summary>
        public abstract Result AssignParameters(TConfiguration configuration);

        public abstract void OnChangedInit();

        public abstract void OnChangeCleanup();

        protected void Notify(object sender, NotificationEventArgs e)
        {
            Notification?.Invoke(sender, e);
        }
    }
}
