/*
 * Runs one message queue per thread slot. Start binds slot 0 to the calling thread and starts a
 * background thread for every other slot, each blocking on its own AutoResetEvent. Posting a
 * message enqueues it, bumps a pending counter and signals that slot's event, but Main is never
 * signalled and is drained only when ProcessMessages is called for it. Reset swaps in a queue
 * array of nulls, so posts are dropped and woken workers exit.
 */
using System;
using System.Threading;

public class ThreadEvents {
	
	public const int workerCount = 5;
	private static Thread[] threads = new Thread[ (byte) Threads.Count];
	private static LockFreeQueue<ThreadMessage>[] messageQueue;
	private static EventWaitHandle[] wait = new AutoResetEvent[ (byte) Threads.Count];

	private static int[] messageCount = new int[ (byte) Threads.Count];
	
	public static void Start() {

		messageQueue = new LockFreeQueue<ThreadMessage>[ (byte) Threads.Count];
		
		for( int i = 0; i < ( byte ) Threads.Count; i++ ) {
			
			if( i == 0 ) {
				threads[ i ] = Thread.CurrentThread;
			}else {
				wait[ i ] = new AutoResetEvent( false );
				threads[ i ] = new Thread( new ParameterizedThreadStart( ProcessMessages ) );
				threads[ i ].Start( (Threads) ( byte ) i );	
			}
			
			// Each queue is created after its thread starts. This works because the worker first
			// blocks on WaitOne and also checks its queue for null.
			messageQueue[ i ] = new LockFreeQueue<ThreadMessage>();
		}
		
	}
	
	public static Threads GetWorker( int index ) {
		// Wraps any index into 0..4, so 7 gives Worker1 plus 2 and -1 gives Worker1 plus 4.
		index = (int) UnityEngine.Mathf.Repeat( index , workerCount );
		return ( Threads )( (byte) ( index + (byte)Threads.Worker1 ) );
	}

	public static void Reset() {

		messageQueue = new LockFreeQueue<ThreadMessage>[ (byte) Threads.Count];
		
		for( int i = 0; i < ( byte ) Threads.Count; i++ ) {
			threads[i] = null;
			// Each woken worker finds a null queue and a null thread slot, so it leaves its loop.
			if( i != 0 && wait[ i ] != null ) wait[ i ].Set();
		}
		
	}
	
	public static void AddThreadMessage( ThreadMessage msg ) {
		AddThreadMessage(  Threads.Main , msg ); 
	}
	
	public static void AddThreadMessage( Threads thread , ThreadMessage msg ) {
		
		// Drops the message when no queue exists, as before Start or after Reset.
		if( messageQueue[ (byte) thread ] == null ) {
			return;
		}
		
		messageQueue[ (byte) thread ].Enqueue( msg );
		messageCount[ (byte) thread]++;
		if( thread != Threads.Main ) wait[ (byte) thread ].Set();
		
	}
	
	public static void Main( onCallback callback , object parameter = null ) {
		
		ThreadMessage msg = new ThreadMessage() {
			callback = delegate(ThreadMessage tmsg) {
				callback();	
			},	
			target = parameter
		};
		
		AddThreadMessage( Threads.Main , msg );
	}

	public static void PIOS( onCallback callback ) {
		
		ThreadMessage msg = new ThreadMessage() {
			callback = delegate(ThreadMessage tmsg) {
				callback();	
			}
		};
		
		AddThreadMessage( Threads.PIOS , msg );
	}

	public static void PIOSUI( onCallback callback ) {
		
		ThreadMessage msg = new ThreadMessage() {
			callback = delegate(ThreadMessage tmsg) {
				callback();	
			}
		};
		
		AddThreadMessage( Threads.PIOSUI , msg );
	}
	
	public static void AddThreadMessage( Threads thread , OnEngineMessage callbackMsg ) {
		
		ThreadMessage msg = new ThreadMessage() {
			callback = callbackMsg
		};
		
		AddThreadMessage( thread , msg ); 
	}

	public static void AddThreadMessage( Threads thread , OnEngineMessage callbackMsg , object target) {
		
		ThreadMessage msg = new ThreadMessage() {
			callback = callbackMsg,
			target = target
		};
		
		AddThreadMessage( thread , msg ); 
	}
	
	public static void doDebugGUI() {
		
		UnityEngine.GUILayout.Space( 30 );
		for( int i = 0; i < threads.Length ; i ++ ) {
			Threads thread = (Threads) ( (byte) i );
			UnityEngine.GUILayout.Label( thread.ToString() + " " + messageCount[ i ] );
		}
	}
	
	public static void ProcessMessages(System.Object context) {

		Threads CURRENT_THREAD = (Threads) ( (byte ) context );
			
		while( true ) {
			
			try{ 
				
				if(CURRENT_THREAD != Threads.Main) wait[ ( byte )CURRENT_THREAD].WaitOne();
				
				ThreadMessage msg;
				// Drains every queued message on each wake, because several Set calls on an
				// AutoResetEvent collapse into one release. A message with endUpdate stops the
				// pass and leaves the rest for the next wake.
				while( messageQueue[ (byte)CURRENT_THREAD] != null && messageQueue[ (byte)CURRENT_THREAD].TryDequeue( out msg ) ) {
					msg.callback( msg );
		
					messageCount[ (byte) CURRENT_THREAD]--;
					if( msg.endUpdate ) { break; }
				}
				// For Main, this makes the call a single drain pass that returns to the caller.
				if( threads[ (byte)CURRENT_THREAD] == null || CURRENT_THREAD == Threads.Main ) { break; }
				
			}catch( Exception ex ) {
				UnityEngine.Debug.LogError( ex + "\n" + Environment.StackTrace );
			}
		}

	}
}
