using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

//
// Change display for when IDE is in debug mode.
//
namespace PriveTra.ProDG
{
    //
    // ProDG operating modes
    //
    [Guid("FDBEF85A-4DD1-457e-87A6-C5F4B038A992")]
    [ComVisible(true)]
    public enum ProDGMode
    {
        /// <summary>
        /// These values cross COM as plain integers, so renumbering them breaks existing clients.
        /// </summary>
        prodgModeDesign	    = 1,    // Default operating mode
        prodgModeDebug	    = 2,    // Debug mode
        prodgModePerf	    = 3,    // Performance engineering mode
    }

    //
    // Callback delegate, with Debug Mode argument
    //
	public delegate void ProDGModeChangeDelegate(ProDGMode Mode);
    //
    // Standard ComEvents call-back interface, that will be triggered when there 
    // is a change in debug mode.
    //
    [ComVisible(true)]
    [Guid("10A965E9-B9BE-4f51-84B2-CDE2D3424313")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IProDGModeChangeEvents
    {
        [DispId(1)]
            void OnProDGModeChange(ProDGMode Mode);
    }
    
    //
    // Provide an event, that triggers on ProDg Mode Changes
    //
    [ComSourceInterfaces(typeof(IProDGModeChangeEvents))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class ProDGModeChangeNotify
    {
        ProDGMode mode = ProDGMode.prodgModeDesign;
        ProDGModeChangeDelegate explicitevents;

        public event ProDGModeChangeDelegate OnProDGModeChange
        {
            // Add and remove lock on this instance, so subscriptions made from different threads
            // do not lose each other.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                explicitevents += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                explicitevents -= value;
            }
        }

        public ProDGModeChangeNotify()
        {
        }

        //
        // Allows the mode to be changed in overall-control
        //
	    public ProDGMode ProDGModeChange
        {
            get
            {
                return mode;
            }

            set
            {
                // Setting the same mode again does nothing, so listeners only hear about real
                // changes.
                if (value != mode)
                {
                    try
                    {
                        // The mode is stored before the listeners run, so a listener that
                        // reads the property back sees the new value.
                        mode = value;
                        if (explicitevents != null)
                        {
                            explicitevents(value);
                        }
                    }
                    catch(Exception e)
                    {
                        // A throwing listener is only traced; the new mode has already been
                        // stored, and any handlers after it in the chain are not called.
                        System.Diagnostics.Trace.WriteLine(e.Message);
                    }
                }
            }
        }
    }
}
