/*
 * Runs a hidden helper process and exchanges newline-terminated text with it over a local TCP
 * connection, turning lines it prints into events and feeding it queued commands.
 * StartInBackground runs ThreadTask, which kills any earlier helper, starts a new one on the next
 * port, connects to it, and starts a send thread and a read thread. Outgoing commands pass through
 * a lock-guarded list: QueueCommand appends and signals, DequeueCommand waits and takes the
 * oldest, and ProcessQueueLoop writes each one. ReadData hands each received line to
 * parsingCallback and, when the stream ends, calls Disconnect to raise Disconnected, kill the
 * helper and close the streams.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace App.Properties
{
    /// <summary>
    /// One shared instance, reached through GetInstance, since the constructor is private.
    /// </summary>
    class BridgeClient
    {
	private static Process midTcpProcess;
	private TcpClient client;
	private StreamReader reader;
	private StreamWriter writer;
	private Thread readThread;
	private Thread sendThread;
	/// <summary>
	/// Set true only after a successful Connect and false when ReadData ends; WriteToServer drops
	/// messages while it is false.
	/// </summary>
	private bool isConnected;

	string processName = StringTable.Get(40324);
	string host = "localhost";
	/// <summary>
	/// RunBinFile increments this before each launch, so the first helper and connection use 5679,
	/// the next 5680, and so on; the helper and ConnectToServer both read this field, so they agree
	/// on the port.
	/// </summary>
	int port = 5678;

	/// <summary>
	/// Holds the latest line that matched the data marker in parsingCallback; empty until one
	/// arrives.
	/// </summary>
	private string lastMessage = "";

	/// <summary>
	/// Pending outgoing commands in FIFO order, shared by queueing threads and the send thread;
	/// every access is under queueLock.
	/// </summary>
	private List<string> commandQueue = new List<string>();
	private List<string> sendData = new List<string>();

	private BridgeClient()
	{
	}

	private static BridgeClient instance = null;
	private static System.Object queueLock = new System.Object ();

	/// <summary>
	/// Sleeps a second, then subscribes this instance to its own StatusRequested and Exit events,
	/// so a status request from the helper is answered with the credentials. Because GetInstance
	/// calls it on first creation, that first call blocks for about a second.
	/// </summary>
	void sigInitCallback ()
	{
		Thread.Sleep (1000);

		GetInstance ().StatusRequested += new StatusRequestedHandler (sigStartCallback);
		GetInstance ().Exit += new ExitHandler (sigDestroyCallback);
	}

	public static BridgeClient GetInstance()
	{
		if (instance == null)
		{
			instance = new BridgeClient();
			instance.sigInitCallback ();
		}
		
		return instance;
	}

	public void StartInBackground ()
	{
		Thread	pThreadTask = new Thread(new ThreadStart(ThreadTask));
		pThreadTask.Name = "pThreadTask";
		pThreadTask.IsBackground = true;
		pThreadTask.Start();
	}

	/// <summary>
	/// Raised from parsingCallback on the read thread. The last replacement removes raw newlines,
	/// which on this line-based channel would otherwise split the password command into two lines.
	/// </summary>
	private void sigStartCallback (object sender, EventArgs e)
	{
		string userName = VpnMonitor.Instance().GetUsername();
		string password = VpnMonitor.Instance().GetPassword();

		password = password.Replace(StringTable.Get(37524), StringTable.Get(78));
		password = password.Replace(StringTable.Get(37527), StringTable.Get(37530));
		password = password.Replace("\n", StringTable.Get(37538));
		
		QueueCommand (StringTable.Get(37543) + userName + "\n");
		QueueCommand (StringTable.Get(37578) + password + "\n");
	}

	private void sigDestroyCallback (object sender, EventArgs e)
	{
	}
	
	public event DataReceivedHandler DataReceived;
	/// <summary>
	/// Each On helper raises its event with a null sender, on the calling thread, which is the read
	/// thread for every call made from parsingCallback; the null check skips events with no
	/// handlers.
	/// </summary>
	private void OnDataReceived (EventArgs e)
	{
		if(DataReceived != null) {
			DataReceived(null, e);
		}
	}

	public event SessionStartedHandler SessionStarted;
	private void OnSessionStarted (EventArgs e)
	{
		if(SessionStarted != null) {
			SessionStarted(null, e);
		}
	}

	public event StatusRequestedHandler StatusRequested;
	private void OnStatusRequested (EventArgs e)
	{
		if(StatusRequested != null) {
			StatusRequested(null, e);
		}
	}

	public event ResetHandler Reset;
	private void OnReset (EventArgs e)
	{
		if(Reset != null) {
			Reset(null, e);
		}
	}

	public event ExitHandler Exit;
	private void OnExit (EventArgs e)
	{
		if(Exit != null) {
			Exit(null, e);
		}
	}

	public event DisconnectedHandler Disconnected;
	private void OnDisconnected (EventArgs e)
	{
		if(Disconnected != null) {
			Disconnected(null, e);
		}
	}

	public event PauseHandler Pause;
	private void OnPause (EventArgs e)
	{
		if(Pause != null) {
			Pause(null, e);
		}
	}

	public event ResumeHandler Resume;
	private void OnResume (EventArgs e)
	{
		if(Resume != null) {
			Resume(null, e);
		}
	}

	public event StopHandler Stop;
	private void OnStop (EventArgs e)
	{
		if(Stop != null) {
			Stop(null, e);
		}
	}

	/// <summary>
	/// Order matters: the helper must be running before the connect, and the send thread must exist
	/// before the startup commands. If the connect fails, isConnected stays false and these
	/// commands are logged and discarded by WriteToServer.
	/// </summary>
	private void ThreadTask()
	{
		ShellUtils.KillProcessByName(processName);
		// Discards anything still queued, such as commands Disconnect added, so the new helper
		// gets only the startup sequence below.
		lock (queueLock) commandQueue.Clear();
		
		RunBinFile ();
		
		Logger.Write(StringTable.Get(37613));
		Thread.Sleep(1000);
		
		ConnectToServer ();
		Thread.Sleep(1000);
		
		sendThread = new Thread(new ThreadStart(ProcessQueueLoop));
		sendThread.Name = StringTable.Get(37688);
		sendThread.IsBackground = true;
		sendThread.Start();
		Thread.Sleep(1000);
		
		QueueCommand (StringTable.Get(37749));
		QueueCommand (StringTable.Get(37760));
		QueueCommand (StringTable.Get(37773));
		QueueCommand (StringTable.Get(37790));
		QueueCommand (StringTable.Get(37815));
		Thread.Sleep(300);
	}

	private void RunBinFile()
	{
		try
		{
			Logger.Write("RunBinFile");
			
			midTcpProcess = new System.Diagnostics.Process();
			midTcpProcess.StartInfo.CreateNoWindow = true;
			midTcpProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
			midTcpProcess.EnableRaisingEvents = true;
			
			port++;
			
			string targetHost = AppSession.Instance().GetHost();
			string id = AppSession.Instance().GetMyID();
			
			Logger.Write(StringTable.Get(37881) + port);
			Logger.Write(StringTable.Get(37936) + targetHost + StringTable.Get(37967) + AppSession.Instance().GetEXEName());
			
			midTcpProcess.StartInfo.Arguments = StringTable.Get(37982) + id + StringTable.Get(38037) + targetHost + StringTable.Get(37527) + AppSession.Instance().GetEXEName() + StringTable.Get(38058) + port + StringTable.Get(38444);
			
			midTcpProcess.StartInfo.FileName = "Renmelin_LinqNet.exe"; 
			// Redirecting standard output requires UseShellExecute to be false.
			midTcpProcess.StartInfo.UseShellExecute=false;
			
            midTcpProcess.StartInfo.RedirectStandardOutput = true;
			
			midTcpProcess.Start();
			
			// Blocks until the helper writes its first output line or closes its output, so
			// ThreadTask does not try to connect before the helper has printed anything. The rest
			// of its output is drained in the background so the helper never blocks on a full pipe.
			string outputText = midTcpProcess.StandardOutput.ReadLine();
			midTcpProcess.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
			
			Logger.Write("RESULT : " + outputText);
			
		}
		catch (Exception err)
		{
			// A failed start is only logged; ThreadTask goes on, and the connect attempt that
			// follows then fails and is logged too.
			Logger.Write(StringTable.Get(21920) + err.ToString ());
		}
	}

	public void ConnectToServer ()
	{
		Logger.Write ("TCPClient::Start");

		// A new client on every call; on failure no streams or read thread are created.
		client = new TcpClient();

		try
		{

			client.Connect(host, port);
			reader = new StreamReader(client.GetStream());
			writer = new StreamWriter(client.GetStream());

			readThread = new Thread(new ThreadStart(ReadData));
			readThread.Name = "readThread";
			readThread.IsBackground = true;
			isConnected = true;

			Logger.Write("[readThread] is start ");
			readThread.Start();


		} catch (Exception ex) {
			Logger.Write("[Error]" + ex.Message);
		}
	}

	public string GetLastMessage()
	{
		return lastMessage;
	}

	/// <summary>
	/// A null from ReadLine means the helper closed the connection and is turned into an
	/// IOException, so a clean close and a socket error leave by the same path. A
	/// ThreadAbortException is rethrown at the end of its catch, so the cleanup after the handlers
	/// runs only on the IOException and null-reader exits.
	/// </summary>
	private void ReadData()
	{
		try
		{
			while (true)
			{
				if (reader == null)
				{
					Logger.Write ("[END: NO readThread]");
					return;
				}
				
				string line = reader.ReadLine();
				
				if (line == null)
				{
					throw new IOException("disconnected");
				}
				
				Logger.Write ("[ReadData] " + line + "\n");
				Console.WriteLine ("[ReadData] " + line + "\n");
				parsingCallback (line);
			}
		}
		catch (ThreadAbortException)
		{
			Logger.Write("[ThreadAbortException]");
		}
		catch (IOException ex)
		{
			Logger.Write("[ReadData IOException] : " + ex.Message);
		}
		
		Logger.Write("[readThread is end]");
		
		isConnected = false;
		
		Disconnect();
	}

	/// <summary>
	/// Markers are tested in a fixed order and most branches return, so a line matching several
	/// markers raises only the first; the setCmdRecognized branch has no return, so that line is
	/// still tested against the later markers.
	/// </summary>
	void parsingCallback (string line)
	{
		if (line.Contains (StringTable.Get(39282)))
		{
			lastMessage = line;
			
			OnDataReceived (EventArgs.Empty);
			return;
		}
		if (line.Contains (StringTable.Get(39301)))
		{
			OnSessionStarted (EventArgs.Empty);
			return;
		}
		if (line.Contains (StringTable.Get(39322)))
		{
			OnStatusRequested (EventArgs.Empty);
			return;
		}
		if (line.IndexOf("setCmdRecognized") != -1)
		{
			Console.WriteLine("parsingCallback:: setCmdRecognized");
			QueueCommand ("respCheckAndReconnect");
		}
		if (line.Contains (StringTable.Get(39434)))
		{
			OnExit (EventArgs.Empty);
			return;
		}
		if (line.StartsWith("EVENT_"))
		{
			if (line.Contains (StringTable.Get(39301)))
			{
				OnSessionStarted (EventArgs.Empty);
				return;
			}
			if (line.Contains (StringTable.Get(39516)))
			{
				OnPause (EventArgs.Empty);
				return;
			}
			if (line.Contains (StringTable.Get(39525)))
			{
				OnResume (EventArgs.Empty);
				return;
			}
			if (line.Contains (StringTable.Get(39534)))
			{
				OnStop (EventArgs.Empty);
				return;
			}
			if (line.Contains (StringTable.Get(39555)))
			{
				Logger.Write ("EVENT_CONNECTIONCLOSED!!!");
				
				// Runs on the read thread, so Disconnect does not abort the current thread;
				// StartInBackground then relaunches the helper on the next port.
				Disconnect ();
				StartInBackground ();
				return;
			}
			if (line.Contains (StringTable.Get(39665)))
			{
				OnExit (EventArgs.Empty);
				return;
			}
			if (line.Contains (StringTable.Get(39684)))
			{
				OnDisconnected (EventArgs.Empty);
				return;
			}
			if (line.Contains (StringTable.Get(39699)))
			{
				OnReset (EventArgs.Empty);
			}
		}
	}

	public void QueueCommand (string message)
	{
		lock (queueLock)
		{
			commandQueue.Add (message);
			Console.WriteLine (StringTable.Get(39726) + commandQueue.Count);
			// Wakes one thread blocked in DequeueCommand.
			Monitor.Pulse (queueLock);
		}
	}

	/// <summary>
	/// Runs on sendThread until aborted and sends at most one command per 200 ms, so the five
	/// startup commands take about a second to go out.
	/// </summary>
	public void ProcessQueueLoop ()
	{
		while(true) {
			string msg = DequeueCommand ();

			WriteToServer (msg);

			System.Console.WriteLine ("SENDED :: (command hidden)");
			Thread.Sleep(200);
		}
	}

	public string DequeueCommand ()
	{
		lock (queueLock)
		{
			// The loop rechecks the count after each wake; Wait releases queueLock so QueueCommand
			// can add meanwhile.
			while (commandQueue.Count == 0)
			{
				Console.WriteLine (StringTable.Get(39840));
				Monitor.Wait (queueLock);
			}
			string msg = commandQueue[0];
			commandQueue.RemoveAt (0);
			return msg;
		}
	}

	/// <summary>
	/// A command taken while disconnected or without a writer is lost, not requeued; the lock on
	/// writer keeps concurrent writes from interleaving.
	/// </summary>
	public void WriteToServer (string message) {
		if (isConnected == true)
		{
			if (writer == null)
			{
				return;
			}
			lock (writer)
			{
				try
				{
					writer.WriteLine (message);
					writer.Flush ();
				}
				catch (Exception)
				{
					Logger.Write ("socket.send error");
				}
			}
		}
		else 
		{
			Logger.Write ("if isConnected is false, do nothing: (command hidden)\n");
		}		
	}
	
	/// <summary>
	/// Raises Disconnected first, then kills the helper, aborts the other worker threads, closes
	/// the streams and replaces the client; every exception after the kill is swallowed.
	/// </summary>
	public void Disconnect()
	{
		OnDisconnected (EventArgs.Empty);
		
		ShellUtils.KillProcessByName (processName);
		Logger.Write (StringTable.Get(40141));
		
		try
		{
			QueueCommand ("respCheckAndReconnect");
			QueueCommand (StringTable.Get(40216));
			Logger.Write ("OK4");
			
			if(readThread != null)
			{
				if(!Thread.CurrentThread.Equals(readThread))    // 만약 현재 스레드가 readThread가 아니면
				{
					readThread.Abort();
				}
				
			}
			
			// When Disconnect is reached from ReadData, sendThread is a different thread and gets
			// aborted, so the send loop stops until ThreadTask starts a new one.
			if(sendThread != null)
			{
				if(!Thread.CurrentThread.Equals(sendThread))
				{
					sendThread.Abort();
				}
				
			}
			
			if(reader != null)
			{
				reader.Close();
			}
			// Setting reader to null makes a ReadData loop that is still running return at its
			// null check.
			reader = null;
			
			if (writer != null)
			{
				writer.Close();
			}
			
			writer = null;
			
			client.Close();
			client = new TcpClient();
			
		} catch (Exception) {}

	}

	/// <summary>
	/// One delegate per event, all with the standard sender and EventArgs signature.
	/// </summary>
	public delegate void ExitHandler (object sender, EventArgs e);
	public delegate void DisconnectedHandler (object sender, EventArgs e);
	public delegate void SessionStartedHandler (object sender, EventArgs e);
	public delegate void PauseHandler (object sender, EventArgs e);
	public delegate void StopHandler (object sender, EventArgs e);
	public delegate void StatusRequestedHandler (object sender, EventArgs e);
	public delegate void ResumeHandler (object sender, EventArgs e);
	public delegate void DataReceivedHandler (object sender, EventArgs e);
	public delegate void ResetHandler (object sender, EventArgs e);
}
}
