using System;

namespace BrineRio
{
    /// <summary>
    /// Good for simple event passage, for example when an event raised after and item changed and binding should update, then binding updater hooks a handler and
    /// uses ItemEventArgs but causes BindingObject to detect property changes and dectech self is changed, not the property.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ItemEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Settable after construction, so handlers may read or replace the item.
        /// </summary>
        public T Item { set; get; }
    }
}
