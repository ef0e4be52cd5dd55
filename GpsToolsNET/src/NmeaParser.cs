using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using GpsToolsNET;

namespace GpsToolsNET
{
	/// <summary>
	/// Event delegate for Generic event.
	/// </summary>
	public delegate void Generic( NmeaSentence Sentence);
	/// <summary>
	/// Event delegate for OnGpsFix event.
	/// </summary>
	public delegate void OnGpsFix( GpsFix Data);
	/// <summary>
	/// Event delegate for OnSatellites event.
	/// </summary>
	public delegate void OnSatellites( Satellites Data);
	/// <summary>
	/// Event delegate for OnMovement event.
	/// </summary>
	public delegate void OnMovement( Movement Data);
	/// <summary>
	/// Event delegate for OnQuality event.
	/// </summary>
	public delegate void OnQuality( Quality Data);
	/// <summary>
	/// Event delegate for OnComStatus event.
	/// </summary>
	public delegate void OnComStatus( ComStatus Data);

	/// <summary>
	/// Automatically gets GPS updates from a GPS receiver and forwards this
	/// information through GPS Tools events.
	/// </summary>
	public class NmeaParser : IDisposable
	{
		#region External functions

		/// <summary>
		/// Handles are plain ints owned by the native library. Every wrapper below passes them back
		/// unchanged.
		/// </summary>
		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_New();

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_Delete( int handle);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_Close( int handle);

		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_GetErrHandle( int handle);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_SetCallbackHWND( int handle, IntPtr hwnd);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_Parse( int handle, string v);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_SetPortEnabled( int handle, bool v);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_SetBaudRate( int handle, int v);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_SetComPort( int handle, short v);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_SetGpsDatum( int handle, short v);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_SetNoEvents( int handle, bool v);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_SetChecksumMandatory( int handle, bool v);

		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_GetGpsFix( int handle, int timeout, short fixtype);

		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_GetSatellites( int handle, int timeout);

		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_GetMovement( int handle, int timeout);

		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_GetQuality( int handle, int timeout);

		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_GetComStatus( int handle);

		[DllImport("GpsLibCE")]
		private extern static void NmeaParser_EventInterval( int handle, int interval, int event_type);

		[DllImport("GpsLibCE", CharSet=CharSet.Unicode)]
		private extern static void NmeaParser_WriteData( int handle, string data, short len);

		[DllImport("GpsLibCE")]
		private extern static int NmeaParser_GetEventData( int handle, ref int event_type);

		#endregion External functions

		#region Public Events

		/// <summary>
		/// Receives all sentences.
		/// </summary>
		public event GpsToolsNET.Generic Generic
		{
			// Synchronized locks the instance, so handlers added or removed from different threads
			// cannot overwrite each other's change to the delegate field.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_generic += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_generic -= value; }
		} // Generic

		/// <summary>
		/// Generates an event every time new GPS fix data is available. 
		/// </summary>
		public event GpsToolsNET.OnGpsFix OnGpsFix
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_ongpsfix += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_ongpsfix -= value; }
		} // OnGpsFix

		/// <summary>
		/// Generates an event every time new satellites data is available. 
		/// </summary>
		public event GpsToolsNET.OnSatellites OnSatellites
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onsatellites += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onsatellites -= value; }
		} // OnSatellites

		/// <summary>
		/// Generates an event every time new movement data is available. 
		/// </summary>
		public event GpsToolsNET.OnMovement OnMovement
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onmovement += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onmovement -= value; }
		} // OnMovement

		/// <summary>
		/// Generates an event every time new quality data is available.
		/// </summary>
		public event GpsToolsNET.OnQuality OnQuality
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onquality += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onquality -= value; }
		} // OnQuality

		/// <summary>
		/// Generates an event every time com port status changes.
		/// </summary>
		public event GpsToolsNET.OnComStatus OnComStatus
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_oncomstatus += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_oncomstatus -= value; }
		} // OnComStatus
		#endregion Public Events

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public NmeaParser()
		{
			// Any failure creating the native parser is reported as the missing-library message.
			// The original exception is not kept.
			try
			{
				m_handle = NmeaParser_New();
			}
			catch( Exception)
			{
				GC.SuppressFinalize(this);
				throw new Exception( "GpsLibCE.dll is missing! Visit vendor.example/gpstools for " + 
				                     "instructions on how to install it." );
			}

			m_error = new Error( NmeaParser_GetErrHandle( m_handle));
			// No callback window is registered. Events are collected instead by the dispatch
			// thread started below.
			NmeaParser_SetCallbackHWND( m_handle, IntPtr.Zero);

			// Started last so m_handle and m_error exist before the thread first asks for event
			// data. This is a background thread, so a parser that is never disposed does not keep
			// the process alive; its loop ends when the native call returns 0 or the parser is
			// disposed.
			m_dispatch_thread = new Thread( new ThreadStart( m_dispatch_func));
			m_dispatch_thread.IsBackground = true;
			m_dispatch_thread.Start();
		} // constructor

		#endregion Constructors

		#region Destructors

		/// <summary>
		/// Destructor
		/// </summary>
		~NmeaParser()
		{
			Dispose(false);
		} // destructor

		/// <summary>
		/// Releases resources held by the class
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // Dispose

		/// <summary>
		/// Only closes the native parser. The handle is deleted by the dispatch thread after its
		/// loop exits, so that thread never calls into a deleted object.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				// Parameter disposing determines the context of the disposal:
				//		false: we are definitely in the object finalizator
				//		true : we are within user actions
				// In order to have a single disposal in the code that is, however,
				// guarded by the m_disposed flag we put it into this base class which,
				// according to the disposing parameter will be beyond any doubt called
				// by the object destructor or, within user context

				m_disposed = true;
				// m_disposed is already set, so the dispatch loop stops at its next check instead
				// of delivering more events.
				NmeaParser_Close( m_handle);

				if (disposing)
				{
					m_error = null;
				} // if
			} // if
		} // Dispose

		#endregion Destructors

		#region Public Methods/Properties

		/// <summary>
		/// Sends a sentence to the NMEA parser.
		/// </summary>
		/// <param name="Sentence"> Sentence to parse </param>
		public void Parse( string Sentence)
		{
			m_check_disposed();
			NmeaParser_Parse( m_handle, Sentence);
			m_check_err();
		} // Parse

		/// <summary>
		/// Enables/disables receiving data over the comport.
		/// </summary>
		public bool PortEnabled
		{
			set {
				m_check_disposed();
				NmeaParser_SetPortEnabled( m_handle, value);
				m_check_err();
			} // set
		} // PortEnabled

		/// <summary>
		/// Sets the communication port speed.
		/// </summary>
		public int BaudRate
		{
			set {
				m_check_disposed();
				NmeaParser_SetBaudRate( m_handle, value);
				m_check_err();
			} // set
		} // BaudRate

		/// <summary>
		/// Sets the communication port to receive GPS data from.
		/// </summary>
		public short ComPort
		{
			set {
				m_check_disposed();
				NmeaParser_SetComPort( m_handle, value);
				m_check_err();
			} // set
		} // ComPort

		/// <summary>
		/// Sets the GPS datum settings.
		/// </summary>
		public Datum GpsDatum
		{
			set {
				m_check_disposed();
				NmeaParser_SetGpsDatum( m_handle, (short)value);
				m_check_err();
			} // set
		} // GpsDatum

		/// <summary>
		/// Set this property to avoid events being made. 
		/// Useful with Parse and GetData and the Generic event.
		/// </summary>
		public bool NoEvents
		{
			set {
				m_check_disposed();
				NmeaParser_SetNoEvents( m_handle, value);
				m_check_err();
			} // set
		} // NoEvents

		/// <summary>
		/// Sets wether a checksum is mandatory for NMEA sentences.
		/// </summary>
		public bool ChecksumMandatory
		{
			set {
				m_check_disposed();
				NmeaParser_SetChecksumMandatory( m_handle, value);
				m_check_err();
			} // set
		} // ChecksumMandatory

		/// <summary>
		/// Holds GpsFix data based on info received from ongpsfix event. 
		/// </summary>
		/// <param name="Timeout">
		/// Timeout for receiving GpsFix data. 
		///		-1 : Infinite
		///		0  : No wait
		///		>0 : Number of milliseconds
		///	</param>
		/// <param name="FixType">
		///	FixType to wait for, -1 for any fix type.
		/// </param>
		/// <returns>
		/// Returns received GpsFix data
		/// </returns>
		public GpsFix GetGpsFix( int Timeout, short FixType)
		{
			m_check_disposed();
			// The timeout follows the documented convention: -1 waits indefinitely, 0 does not
			// wait, and a positive value is milliseconds. A result of 0 means no data, and the
			// method returns null. The caller owns any returned wrapper and should dispose it.
			int v = NmeaParser_GetGpsFix( m_handle, Timeout, FixType);
			m_check_err();
			if (v != 0)
			{
				return new GpsFix( v);
			} // if
			else
			{
				return null;
			} // else
		} // GetGpsFix

		/// <summary>
		/// 	Holds ISpatialGPSSatellites based on info recieved from onsatellites event.
		/// </summary>
		/// <param name="Timeout">
		/// Timeout for receiving Satellites data. 
		///		-1 : Infinite
		///		0  : No wait
		///		>0 : Number of milliseconds
		///	</param>
		/// <returns>
		/// Returns received Satellites data
		/// </returns>
		public Satellites GetSatellites( int Timeout)
		{
			m_check_disposed();
			int v = NmeaParser_GetSatellites( m_handle, Timeout);
			m_check_err();
			if (v != 0)
			{
				return new Satellites( v);
			} // if
			else
			{
				return null;
			} // else
		} // GetSatellites

		/// <summary>
		/// Holds ISpatialGPSMovement based on info recieved from onmovement event.
		/// </summary>
		/// <param name="Timeout">
		/// Timeout for receiving Movement data. 
		///		-1 : Infinite
		///		0  : No wait
		///		>0 : Number of milliseconds
		///	</param>
		/// <returns>
		/// Returns received Movement data
		/// </returns>
		public Movement GetMovement( int Timeout)
		{
			m_check_disposed();
			int v = NmeaParser_GetMovement( m_handle, Timeout);
			m_check_err();
			if (v != 0)
			{
				return new Movement( v);
			} // if
			else
			{
				return null;
			} // else
		} // GetMovement

		/// <summary>
		/// Holds ISpatialGPSQuality based on info recieved from onquality event.
		/// </summary>
		/// <param name="Timeout">
		/// Timeout for receiving Quality data. 
		///		-1 : Infinite
		///		0  : No wait
		///		>0 : Number of milliseconds
		///	</param>
		/// <returns>
		/// Returns received Quality data
		/// </returns>
		public Quality GetQuality( int Timeout)
		{
			m_check_disposed();
			int v = NmeaParser_GetQuality( m_handle, Timeout);
			m_check_err();
			if (v != 0)
			{
				return new Quality( v);
			} // if
			else
			{
				return null;
			} // else
		} // GetQuality

		/// <summary>
		/// Holds ISpatialGPSComStatus based on info recieved from oncomstatus event.
		/// </summary>
		/// <returns> Returns received ComStatus data </returns>
		public ComStatus GetComStatus()
		{
			m_check_disposed();
			int v = NmeaParser_GetComStatus( m_handle);
			m_check_err();
			if (v != 0)
			{
				return new ComStatus( v);
			} // if
			else
			{
				return null;
			} // else
		} // GetComStatus

		/// <summary>
		/// Writes raw data over the communication port.
		/// </summary>
		/// <param name="Data"> Data to send </param>
		public void WriteData( string Data)
		{
			m_check_disposed();
			// Length counts UTF-16 code units, matching the CharSet.Unicode marshalling of Data. A
			// null Data throws here, before any native call.
			int dataLength = Data.Length;
			NmeaParser_WriteData( m_handle, Data, (short)dataLength);
			m_check_err();
		} // WriteData

		/// <summary>
		/// Specifies the minimum interval in milliseconds between events.
		/// </summary>
		/// <param name="Interval"> Milliseconds between events </param>
		/// <param name="EventType"> Event type to specify interval for </param>
		public void EventInterval( int Interval, int EventType)
		{
			m_check_disposed();
			NmeaParser_EventInterval( m_handle, Interval, EventType);
			m_check_err();
		} // EventInterval

		/// <summary>
		/// Specify a control to do all the GPS events in. This is
		/// necessary when using GPSTools from managed code.
		/// </summary>
		public System.Windows.Forms.Control Parent
		{
			// With a parent, handlers run on that control's thread through Invoke. Without one,
			// they run on the dispatch thread. The field is read for every event, so a change
			// applies from the next event on.
			set {
				m_check_disposed();
				m_parent = value;
			} // set
		} // Parent

		#endregion Public Methods/Properties

		#region Internal Operations

		// For managed code and asynch events
		internal void m_dispatch_func()
		{
			int datalen = 0;
			int type = 0;
			do
			{
				// Blocks in native code until an event is ready. It returns the event's data
				// handle and sets type. A handle of 0 ends the loop.
				datalen = NmeaParser_GetEventData( m_handle, ref type);
				if (datalen == 0) break;
				if (m_disposed) break;

				// Handles changing to main thread
				if (m_parent != null && !m_disposed)
				{
					CallbackWrapper c = new CallbackWrapper( this);
					c.EventData = datalen;
					c.EventType = type;
					try {
						// Invoke waits for the handler to finish, so events reach the UI thread
						// one at a time and in order. ObjectDisposedException, from the control or
						// the parser, ends the loop. Any other exception is ignored so that one
						// failing handler does not stop dispatch.
						m_parent.Invoke( new EventHandler( c.ChangeToMainThread));
					} // try
					catch( ObjectDisposedException) { break; }
					catch( Exception) { }
					// Gives up the rest of the time slice after each event sent to the UI thread.
					Thread.Sleep( 0);
				} // if 
				else if (!m_disposed)
				{
					CallbackWrapper c = new CallbackWrapper( this);
					c.EventData = datalen;
					c.EventType = type;
					try {
						// Without a parent, handlers run directly on this dispatch thread.
						DoEvent( c);
					} // try
					catch( ObjectDisposedException) { break; }
					catch( Exception) { }
				} // if
			} while (!m_disposed);

			// The native parser is deleted here, after the last native event call, rather than in
			// Dispose. The parser counts as disposed from here on, however the loop ended.
			m_disposed = true;
			NmeaParser_Delete( m_handle);
			m_handle = 0;
		} // m_dispatch_func

		// Receives messages from Window and directs them to correct event handler
		internal void OnMessage( Microsoft.WindowsCE.Forms.Message msg)
		{
			// Here the event type arrives in WParam and the data handle in LParam.
			if (msg.Msg == CBWin.WM_GPSTOOLS_EV)
			{
				CallbackWrapper c = new CallbackWrapper( this);
				c.EventType = (int)msg.WParam;
				c.EventData = (int)msg.LParam;
				DoEvent( c);
			} // if
		} // OnMessage

		// Directs an event to the correct handler
		internal void DoEvent( CallbackWrapper wrapper)
		{
			// Each event handle gets exactly one owner. Either it is wrapped and passed to the
			// handlers, and the wrapper deletes it when disposed or finalized, or it is deleted at
			// once when no handler is attached. Each handler field is read once, so a handler removed
			// on another thread meanwhile cannot leave a null delegate to call. Types other than the
			// constants below are ignored.
			switch( wrapper.EventType) {

			case EV_GENERIC: // Generic
				GpsToolsNET.Generic generic = m_generic;
				if (generic != null)
					generic( new NmeaSentence( wrapper.EventData));
				else
					NmeaSentence.NmeaSentence_Delete( wrapper.EventData);
				break;

			case EV_GPSFIX: // GpsFix
				GpsToolsNET.OnGpsFix ongpsfix = m_ongpsfix;
				if (ongpsfix != null)
					ongpsfix( new GpsFix( wrapper.EventData));
				else
					GpsFix.GpsFix_Delete( wrapper.EventData);
				break;

			case EV_SATELLITES: // Satellites
				GpsToolsNET.OnSatellites onsatellites = m_onsatellites;
				if (onsatellites != null)
					onsatellites( new Satellites( wrapper.EventData));
				else
					Satellites.Satellites_Delete( wrapper.EventData);
				break;

			case EV_MOVEMENT: // Movement
				GpsToolsNET.OnMovement onmovement = m_onmovement;
				if (onmovement != null)
					onmovement( new Movement( wrapper.EventData));
				else
					Movement.Movement_Delete( wrapper.EventData);
				break;

			case EV_QUALITY: // Quality
				GpsToolsNET.OnQuality onquality = m_onquality;
				if (onquality != null)
					onquality( new Quality( wrapper.EventData));
				else
					Quality.Quality_Delete( wrapper.EventData);
				break;

			case EV_COMSTATUS: // ComStatus
				GpsToolsNET.OnComStatus oncomstatus = m_oncomstatus;
				if (oncomstatus != null)
					oncomstatus( new ComStatus( wrapper.EventData));
				else
					ComStatus.ComStatus_Delete( wrapper.EventData);
				break;
			} // switch
		} // DoEvent

		#endregion Internal Operations

		#region Private Operations
		// Event identifier constants (see GpsLib for explanations)

		private const int EV_GENERIC = 1;
		/// <summary>
		/// These must equal the event type numbers reported by the native library, both through
		/// GetEventData and through the window message.
		/// </summary>
		private const int EV_GPSFIX = 5;
		private const int EV_SATELLITES = 6;
		private const int EV_MOVEMENT = 7;
		private const int EV_QUALITY = 8;
		private const int EV_COMSTATUS = 9;

		private void m_check_disposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException( "NmeaParser");
			} // if
		} // m_check_disposed

		private void m_check_err()
		{
			// m_error is null after Dispose(true). Each public member calls m_check_disposed
			// first, so this is not reached then.
			m_error.m_check_err();
		} // m_check_err

		#endregion Private Operations

		#region Private variables

		/// <summary>
		/// Holds all delegates
		/// </summary>
		// -- GPS Tools
		private GpsToolsNET.Generic	m_generic;
		private GpsToolsNET.OnGpsFix	m_ongpsfix;
		private GpsToolsNET.OnSatellites	m_onsatellites;
		private GpsToolsNET.OnMovement	m_onmovement;
		private GpsToolsNET.OnQuality	m_onquality;
		private GpsToolsNET.OnComStatus	m_oncomstatus;

		/// <summary>
		/// Thread for dispatch function
		/// </summary>
		private Thread m_dispatch_thread = null;

		/// <summary>
		/// Disposed flag
		/// </summary>
		private bool m_disposed = false;
		/// <summary>
		/// Handle to the unmanaged object
		/// </summary>
		private int m_handle = 0;
		/// <summary>
		/// Our error handle
		/// </summary>
		private Error m_error = null;

		/// <summary>
		/// Parent to do events in, null if no specific parent
		/// </summary>
		private Control m_parent = null;

		#endregion Private variables
	} // NmeaParser
} // GpsToolsNET
