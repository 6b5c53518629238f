/*
 * Exercises the configuration replication over loopback TCP: TCPSync's paired send and get calls
 * for files, folders and strings, a TcpXmlSyncReceive server against a TcpSyncSend client,
 * stopping a sender that cannot reach its server, and the WaitFile and SyncMarker rules around the
 * client.sync marker. Each test works in a fresh folder from TestFolders.New with a LogWriter
 * inside it. The network tests pick ports at run time, run one side on a background task or
 * thread, and bound every wait, so a stalled peer fails the test instead of hanging it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GARNELIX.TcpSyncFile;
using Xunit;

// The configuration replication: the transfer layer, one real client/server exchange, and the
// client.sync marker that keeps replication and the console apart. Every end keeps its files inside
// its configuration folder.
public class ReplicationTests
{
    [Fact]
    public void TCPSync_SendsFilesAndAFolderThatReplaceTheOtherEndsCopies()
    {
        string root = TestFolders.New();
        LogWriter log = new LogWriter(Path.Combine(root, "Logs"), "sync.log", "TEST");
        string source = Path.Combine(root, "source");
        string target = Path.Combine(root, "target");
        Directory.CreateDirectory(Path.Combine(source, "Script", "sub"));
        Directory.CreateDirectory(Path.Combine(source, "Script", "empty"));
        Directory.CreateDirectory(Path.Combine(target, "Script"));
        File.WriteAllText(Path.Combine(source, "settings.cfg"), "<Settings>v2</Settings>");
        File.WriteAllText(Path.Combine(source, "lock.cfg"), "");
        File.WriteAllText(Path.Combine(source, "Script", "sub", "logon.cmd"), "echo hi");
        // The target's stale lock.cfg and Script\old.cmd must both go, showing that a received
        // file overwrites and a received folder replaces instead of merging.
        File.WriteAllText(Path.Combine(target, "lock.cfg"), "10.0.0.9|2026-01-01T10:00:00Z");
        File.WriteAllText(Path.Combine(target, "Script", "old.cmd"), "gone");

        // Port 0 lets the OS pick a free port; the client reads it back from LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The sending side runs on its own task while the test thread receives; its sends must
        // match the get calls below one for one and in the same order, since both ends use the one
        // stream in sequence.
        Task sending = Task.Run(() =>
        {
            using (TcpClient peer = listener.AcceptTcpClient())
            using (NetworkStream stream = peer.GetStream())
            {
                TCPSync.sendFile(Path.Combine(source, "settings.cfg"), stream, log, false);
                TCPSync.sendFile(Path.Combine(source, "lock.cfg"), stream, log, false);
                TCPSync.sendFile(Path.Combine(source, "Script"), stream, log, true);
                // menu.cfg does not exist in source, so this call sends the sender's answer for a
                // missing file.
                TCPSync.sendFile(Path.Combine(source, "menu.cfg"), stream, log, false);
                TCPSync.sendString("done", stream, log);
            }
        });
        using (TcpClient client = new TcpClient())
        {
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            NetworkStream stream = client.GetStream();
            Assert.True(TCPSync.getFile(client, Path.Combine(target, "settings.cfg"), false, stream, log));
            // an empty file is content, not the empty "nothing to send" answer
            Assert.True(TCPSync.getFile(client, Path.Combine(target, "lock.cfg"), false, stream, log));
            Assert.True(TCPSync.getFile(client, Path.Combine(target, "Script"), true, stream, log));
            // a file the sender lacks: nothing comes, nothing is written, and the session stays in step
            Assert.False(TCPSync.getFile(client, Path.Combine(target, "menu.cfg"), false, stream, log));
            Assert.Equal("done", TCPSync.getString(client, stream, log));
            // Once the sender has disposed its stream, getString returns null.
            Assert.Null(TCPSync.getString(client, stream, log));
        }
        // A send that never completes fails the test after 10 seconds instead of hanging it.
        Assert.True(sending.Wait(10000));
        listener.Stop();

        Assert.Equal("<Settings>v2</Settings>", File.ReadAllText(Path.Combine(target, "settings.cfg")));
        Assert.Equal("", File.ReadAllText(Path.Combine(target, "lock.cfg")));
        Assert.False(File.Exists(Path.Combine(target, "Script", "old.cmd")));
        Assert.True(Directory.Exists(Path.Combine(target, "Script", "empty")));
        // Equal directory hashes show that the nested sub\logon.cmd and the empty folder arrived
        // as they were sent.
        Assert.Equal(TCPSync.GetDirectoryHash(Path.Combine(source, "Script"), log), TCPSync.GetDirectoryHash(Path.Combine(target, "Script"), log));
        Assert.False(File.Exists(Path.Combine(target, "menu.cfg")));
        // GetFileHash reports "EMPTY" for a path that does not exist.
        Assert.Equal("EMPTY", TCPSync.GetFileHash(Path.Combine(target, "menu.cfg"), log));
        // Only Script is left in target, so no temporary or extra folder stays beside the received
        // one.
        Assert.Single(Directory.GetDirectories(target));
    }

    [Fact]
    public void Replication_ClientGetsTheServersFilesPutsItsOwnAndIsRecordedAsAnAgent()
    {
        string root = TestFolders.New();
        LogWriter log = new LogWriter(Path.Combine(root, "Logs"), "replication.log", "TEST");
        string serverDir = Path.Combine(root, "server");
        string clientDir = Path.Combine(root, "client");
        // The port is chosen up front because both TcpXmlSyncReceive and TcpSyncSend take it in
        // their constructors.
        int port = FreePort();

        // Building the receiver must create serverDir, because the next lines write into it
        // without creating it.
        TcpXmlSyncReceive receiver = new TcpXmlSyncReceive(serverDir, log, port);
        File.WriteAllText(Path.Combine(serverDir, "settings.cfg"), "<Settings>v2</Settings>");
        Directory.CreateDirectory(Path.Combine(serverDir, "Script"));
        File.WriteAllText(Path.Combine(serverDir, "Script", "logon.cmd"), "echo hi");
        File.WriteAllText(Path.Combine(serverDir, "agents.cfg"), "<Agents></Agents>");
        // A background thread cannot keep the test process alive if the listener hangs;
        // startListening keeps running until stop() is called.
        Thread listening = new Thread(receiver.startListening) { IsBackground = true };
        listening.Start();
        try
        {
            // Like the receiver, the sender's constructor must create clientDir, since menu.cfg is
            // written there next.
            TcpSyncSend sender = new TcpSyncSend(clientDir, log, port, "127.0.0.1", 10000);
            File.WriteAllText(Path.Combine(clientDir, "menu.cfg"), "<Menu/>");
            // Waits up to 5 seconds for the listener to accept connections before any sync starts.
            Assert.True(WaitUntil(() => TCPSync.ServerIsReachable("127.0.0.1", port)));

            // Fetches settings.cfg as a file and Script as a folder from the server into
            // clientDir; the first array lists file names and the second folder names.
            Assert.True(sender.startSyncFileOrDirForConsole(clientDir, port, "127.0.0.1", false,
                new IEnumerable[] { "settings.cfg" }, new IEnumerable[] { "Script" }));
            Assert.Equal("<Settings>v2</Settings>", File.ReadAllText(Path.Combine(clientDir, "settings.cfg")));
            Assert.Equal("echo hi", File.ReadAllText(Path.Combine(clientDir, "Script", "logon.cmd")));

            Assert.True(sender.singleSendForConsole("menu.cfg", false));
            // The server stores a PUT after the client has hung up.
            Assert.True(WaitUntil(() => File.Exists(Path.Combine(serverDir, "menu.cfg"))));
            Assert.Equal("<Menu/>", File.ReadAllText(Path.Combine(serverDir, "menu.cfg")));

            // The server records each connecting client in agents.cfg by its IP address.
            Assert.Contains("<AgentIp>127.0.0.1</AgentIp>", File.ReadAllText(Path.Combine(serverDir, "agents.cfg")));
            // Once the name lookup has answered (localhost), a later connection records what it gave.
            Assert.True(WaitUntil(() => sender.singleSendForConsole("menu.cfg", false)
                && File.ReadAllText(Path.Combine(serverDir, "agents.cfg")).Contains("<IsOnline>true</IsOnline>")));
        }
        finally
        {
            // stop is static, so it ends the receiver without the instance; it runs in finally so
            // a failed assertion cannot leave the listener thread running and the port bound.
            TcpXmlSyncReceive.stop();
        }
        // The join is bounded, so a receiver that ignores stop fails here instead of hanging the
        // run.
        Assert.True(listening.Join(5000), "stop() must end the receiver's thread");
    }

    [Fact]
    public void Replication_StopSendingEndsASenderStillWaitingForItsServer()
    {
        string root = TestFolders.New();
        LogWriter log = new LogWriter(Path.Combine(root, "Logs"), "replication.log", "TEST");
        // Nothing listens on this free port, so startSending keeps retrying.
        TcpSyncSend sender = new TcpSyncSend(Path.Combine(root, "client"), log, FreePort(), "127.0.0.1", 10000);
        Thread sending = new Thread(sender.startSending) { IsBackground = true };
        sending.Start();
        // Gives the thread time to enter its retry loop before it is told to stop.
        Thread.Sleep(300);
        sender.stopSending();
        // The join is bounded by 3 seconds, so a sender that stays in its retry loop fails the
        // test instead of hanging it.
        Assert.True(sending.Join(3000), "stopSending must end the thread retrying an unreachable server");
    }

    [Fact]
    public void WaitFile_TheConsolesMarkerKeepsReplicationOutUntilItIsReleased()
    {
        string dir = TestFolders.New();
        LogWriter log = new LogWriter(Path.Combine(dir, "Logs"), "sync.log", "TEST");
        string path = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Config")).FullName, "client.sync");
        // NewOwner makes an owner id for this caller; holds are written with it and checked
        // against it.
        string console = SyncMarker.NewOwner();

        // Passing true takes an editing hold, as the console does; replication rounds pass false,
        // and IsEditing reflects the flag.
        Assert.True(WaitFile.WaitForSync(path, true, log, console));
        Assert.True(WaitFile.ReadSync(path).IsHeldBy(console));
        Assert.True(WaitFile.ReadSync(path).IsEditing);

        // a replication round waits, then gives up while the console holds the marker
        Assert.False(WaitFile.WaitForSync(path, false, log));
        Assert.True(WaitFile.ReadSync(path).IsHeldBy(console));

        // The console renews its own hold and then releases it, leaving the marker free.
        Assert.True(WaitFile.RenewSync(path, true, console));
        Assert.True(WaitFile.UnlockForSync(path));
        Assert.True(WaitFile.ReadSync(path).IsFree);

        // With the marker free, a replication round takes it without the editing flag and releases
        // it again.
        Assert.True(WaitFile.WaitForSync(path, false, log));
        Assert.False(WaitFile.ReadSync(path).IsEditing);
        Assert.True(WaitFile.UnlockForSync(path));

        // another process's live hold is not this process's to clear; a stale one is taken over
        string other = "someone/1/abc";
        // Compose writes a marker as if another owner had taken an editing hold just now.
        File.WriteAllText(path, SyncMarker.Compose(true, DateTime.UtcNow, other));
        // UnlockForSync refuses a fresh hold by another owner and leaves the marker as it was.
        Assert.False(WaitFile.UnlockForSync(path));
        Assert.True(WaitFile.ReadSync(path).IsHeldBy(other));
        // Backdating the time by StaleMinutes makes that hold stale, so WaitForSync takes it over
        // at once; the stopwatch checks it took under a second instead of waiting.
        File.WriteAllText(path, SyncMarker.Compose(true, DateTime.UtcNow.AddMinutes(-SyncMarker.StaleMinutes), other));
        Stopwatch clock = Stopwatch.StartNew();
        Assert.True(WaitFile.WaitForSync(path, true, log, console));
        Assert.True(clock.ElapsedMilliseconds < 1000);
        Assert.True(WaitFile.ReadSync(path).IsHeldBy(console));
    }

    /// <summary>
    /// Binds port 0 so the OS chooses a port, reads it, then stops the probe so the caller can bind
    /// that port.
    /// </summary>
    private static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Polls the condition every 50 ms for up to 5 seconds, returning true as soon as it holds and
    /// false on timeout; the condition may have side effects, which the agent-record test relies
    /// on.
    /// </summary>
    private static bool WaitUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 5000)
        {
            if (condition()) return true;
            Thread.Sleep(50);
        }
        return false;
    }
}
