/*
 * Holds a mode value and notifies subscribers when it changes, exposed to COM with
 * IProDGModeChangeEvents as the event source interface. Subscribers share one multicast delegate
 * that is updated without locks. Setting ProDGModeChange to a different value stores it and then
 * invokes that delegate with the new value.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace BELRAVEL
{
    [ComSourceInterfaces(typeof(IProDGModeChangeEvents))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class ProDGModeChangeNotify
    {
        /// <summary>
        /// Every instance starts in design mode, so a first assignment of prodgModeDesign raises no
        /// event.
        /// </summary>
        private ProDGMode mode = ProDGMode.prodgModeDesign;
        private ProDGModeChangeDelegate _delegate;
        
        public event ProDGModeChangeDelegate OnProDGModeChange
        {
            add
            {
                ProDGModeChangeDelegate d;
                ProDGModeChangeDelegate d2 = _delegate;
                // Builds the combined delegate from a snapshot and publishes it only if _delegate
                // still equals that snapshot; otherwise another thread changed it first and the
                // loop retries with the newer value, so no subscription is lost.
                do
                {
                    d = d2;
                    ProDGModeChangeDelegate value2 = (ProDGModeChangeDelegate)Delegate.Combine(d, value);
                    d2 = Interlocked.CompareExchange<ProDGModeChangeDelegate>(ref this._delegate, value2, d);
                }
                while (d2 != d);
            }
            remove
            {
                ProDGModeChangeDelegate d;
                ProDGModeChangeDelegate d2 = _delegate;
                // Same retry loop as add; removing a handler that was never added leaves the list
                // as it was.
                do
                {
                    d = d2;
                    ProDGModeChangeDelegate value2 = (ProDGModeChangeDelegate)Delegate.Remove(d, value);
                    d2 = Interlocked.CompareExchange<ProDGModeChangeDelegate>(ref this._delegate, value2, d);
                }
                while (d2 != d);
            }
        }

        public ProDGMode ProDGModeChange 
        {
            get { return mode; }

            set 
            {
                // Assigning the current value does nothing, so handlers only ever see real
                // changes.
                if (value != mode)
                {

                    try
                    {
                        // The mode is stored whether or not a handler is subscribed.
                        mode = value;
                        if (_delegate != null)
                        {
                            // The handlers run in subscription order; if one throws, the ones
                            // after it are not called for this change.
                            _delegate(value);
                        }
                    }
                    catch (Exception e)
                    {
                        // A handler's exception is only traced, so the new mode stays in place and
                        // the setter never throws.
                        Trace.WriteLine(e.Message);
                    }
                }
            }
        }
    }
}
