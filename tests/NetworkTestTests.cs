using Xunit;

//the network test screen: two programs on this machine, each listening and sending to the other
public class NetworkTestTests
{
    [Fact]
    public void SelfCheckThenEachSideShowsWhatTheOtherSentOverTcpAndUdp()
    {
        using (var a = new Game("NetworkTest"))
        using (var b = new Game("NetworkTest"))
        {
            // each program's own client first connects to its own server and is given ID 100.
            a.WaitFor("My ID is: 100", a.WaitFor("[CLIENT] Server confirmed connection"));
            a.WaitFor("[CLIENT] Player Connected: ServerPlayerName");

            //the listener binds the machine's own address, which the sender is given
            string ip = NetworkManager.GetLANIP().ToString();
            // both listen on this machine's address, each sending to the other's port.
            a.Do("type MyPort 7001", "click Listen", "type Ip " + ip, "type Port 7002");
            b.Do("type MyPort 7002", "click Listen", "type Ip " + ip, "type Port 7001");
            a.WaitFor("[TCP] Waiting for a new connection...");
            b.WaitFor("[TCP] Waiting for a new connection...");

            a.Do("type Message hello", "click Send");
            b.Do("type Message hi there", "click Send");
            b.WaitFor("[TCP] Message from");
            b.WaitFor("[UDP] + Message from");
            // each message arrives twice, once over TCP and once over UDP.
            b.ShowUntil(@"MessageBoard ""\[\] hello\n\[\] hello");
            a.ShowUntil(@"MessageBoard ""\[\] hi there\n\[\] hi there");
        }
    }
}
