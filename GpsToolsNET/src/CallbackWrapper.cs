/*
 * Carries one event's type and data to an NmeaParser. ChangeToMainThread has the EventHandler
 * signature and just hands this wrapper to the parent's DoEvent.
 */
using System;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for CallbackWrapper.
	/// </summary>
	class CallbackWrapper
	{
        internal int EventData = 0;
        internal int EventType = 0;
        private NmeaParser m_parent = null;

        internal CallbackWrapper(NmeaParser parent)
        {
            m_parent = parent;
        }

        internal void ChangeToMainThread(object o, System.EventArgs ea)
        {
            m_parent.DoEvent(this);
        }
    }
}
