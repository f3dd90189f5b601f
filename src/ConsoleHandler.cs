using System;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine;


public class ConsoleHandler
{
	private const int MF_BYCOMMAND = 0x00000000;
	public const int SC_CLOSE = 0xF060;
	/// <summary>
	/// This is -11 reinterpreted as unsigned, the Win32 selector for standard output.
	/// </summary>
	private const uint StdOutputHandle = unchecked((uint)-11);
	private const int SW_HIDE = 0;
	private const int SW_SHOW = 5;
	private const int WS_EX_APPWINDOW = 0x40000;
	private const int GWL_EXSTYLE = -20;
	private const int WS_EX_TOOLWINDOW = 0x80;

	#region console window visibility
	[DllImport("kernel32.dll", ExactSpelling = true)]
	private static extern System.IntPtr GetConsoleWindow();

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
	static extern int AllocConsole();
	
	[DllImport ("kernel32.dll", ExactSpelling = true, SetLastError = true)]
	static extern bool FreeConsole();
	#endregion

	public enum CtrlTypes
	{
		CTRL_C_EVENT = 0,
		CTRL_BREAK_EVENT,
		CTRL_CLOSE_EVENT,
		CTRL_LOGOFF_EVENT = 5,
		CTRL_SHUTDOWN_EVENT
	}

	public delegate bool HandlerRoutine(CtrlTypes CtrlType);

	//should we stop?
	private static bool _doIStop;

	//allow us to create and hold a reference to a console event callback
	private static HandlerRoutine consoleHandler;
	
	//reference to console for logging and shit
	private static StreamWriter writer;

	//see if were supposed to close the console
	private static bool _userRequestExit = false;
	
	[DllImport("Kernel32")]
	public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

	#region std redirection
	[DllImport("kernel32.dll")]
	private static extern IntPtr GetStdHandle(UInt32 nStdHandle);
	
	[DllImport("kernel32.dll")]
	private static extern void SetStdHandle(UInt32 nStdHandle, IntPtr handle);
	#endregion

	public static void Setup()
	{
		Start();
	}

	private static void Start()
	{
		AllocConsole();

		//I'd rather have it start hidden or something, but some stupid component can't render seperate cameras in
		//hidden windows. Hrm.
		//Best solution is have it allocated but create it off screen before we hide it. Hrm...
		//that sounds like the worst fucking solution. waves hands a rainbow appears, then the error pops up
		//"Redirect Std::Out to where now?!" I hate this so much
		//all it is, though, is that AllocConsole and other methods are time sensitive. They operate over time and not
		//instantly, so it doesn't take effect.
		//so doing a random thread.sleep because this fixes everything? seems like the last thing to do!
		//seems like a perfectly reasonable hack! no more worries that you have to restart things anymore
		System.Threading.Thread.Sleep(100);
		System.Diagnostics.Process curProccess = System.Diagnostics.Process.GetCurrentProcess();
		
		//add an event handler to detect when the console window closes
		consoleHandler = new HandlerRoutine(ConsoleCtrlCheck);
		// The delegate is kept in a static field because native code holds the callback. If only a
		// local referenced it, the garbage collector could reclaim it, and a later console event
		// would call into freed memory.
		SetConsoleCtrlHandler(consoleHandler, true);
			
		//this little shit spawns a console without a valid STDOUT stream
		//hence the necessary rigermrole below, (see also the custom writer just below)
		IntPtr ptr = new IntPtr( 7 );
		
		//Setting the STD
		IntPtr CheckPtr = GetStdHandle(StdOutputHandle);
		// The handle is replaced only when GetStdHandle reports none (zero) or
		// INVALID_HANDLE_VALUE (-1); a working stdout is left alone.
		if(CheckPtr == IntPtr.Zero || CheckPtr == new IntPtr(-1))
		{
			SetStdHandle(StdOutputHandle, ptr);
		}
		
		//Set writer to real console
		writer = new StreamWriter(Console.OpenStandardOutput())
		{
			AutoFlush = true
		};
		// AutoFlush makes each line reach the console immediately instead of waiting in the
		// writer's buffer.
		Console.SetOut(writer);
		
		//write all debug messages to the console
		Logmister.logCallback += LogCallback;
	}

	/// <summary>
	/// Log messages may arrive on any thread, so writing is queued onto the main thread. Only
	/// errors carry the stack trace.
	/// </summary>
	private static void LogCallback(string condition, string stackTrace, LogType type)
	{
		//need to dispatch onto the main thring here!
		ThreadEvents.AddThreadMessage(Threads.Main, 
		                              (ThreadMessage msg) => 
		{
			if(type == LogType.Error)
			{
				writer.WriteLine(condition + " : " + stackTrace);
			}
			else
			{
				writer.WriteLine(condition);
			}
	    });
	}

	//on close event, free all allocated console resources and all that
		//I don't know about the characteristics of the asset bundles I might or might not be storing, so I can't know
		//where I would need to release them here, so, might as well be safe about it.
	private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
	{
		// Every listed event saves state and frees the console. Returning true tells Windows the
		// event was handled, so the default handler does not run.
		switch(ctrlType)
		{
		case CtrlTypes.CTRL_C_EVENT:
		case CtrlTypes.CTRL_BREAK_EVENT:
		case CtrlTypes.CTRL_CLOSE_EVENT:
		case CtrlTypes.CTRL_LOGOFF_EVENT:
		case CtrlTypes.CTRL_SHUTDOWN_EVENT:
			//official is store the master pod so it persists between instances! 
			gc.system.OnApplicationQuit();
			FreeConsole();
			break;
		}
		return true;
	}
}
