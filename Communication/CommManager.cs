/*
 * Takes queued outgoing messages, sends them to remote peers over .NET Remoting TCP channels, and
 * reports each outcome back to the local machine. A worker loop takes "ip:port:message" strings
 * from MessageSender's queue, splits and validates them, and reconnects the client channel when
 * the target changes or the last send failed. It then calls enQReceiveQ on a proxy for the remote
 * MessageReceiver. Every outcome is written as "status:report:message" into the local
 * MessageReceiver. The connection fields and the last result are plain instance state that the
 * loop's helper methods write without locking.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;

namespace Communication
{ 
  public class CommManager
  {
    /// <summary>
    /// Local receiver that gets the status reports. MyRemote is the proxy for the peer last
    /// connected to and stays null until setUpClient first runs.
    /// </summary>
    MessageReceiver MyReceiver;
    MessageReceiver MyRemote;
    MessageSender MySender;
    /// <summary>
    /// One client channel object is reused for every connection; each reconnect unregisters it and
    /// registers it again.
    /// </summary>
    TcpClientChannel channel;

    /// <summary>
    /// currentIP and currentPort are the target of the registered proxy, while newIP and newPort
    /// are the target of the message being handled. Comparing them decides whether to reconnect.
    /// </summary>
    string currentIP = "";
    string newIP = "";

    string currentPort = "";
    string newPort = "";

    /// <summary>
    /// Set by whichever step ran last and sent by reportToLocalMachine together with Msg.
    /// </summary>
    string status = "";
    string report = "";

    string Msg = "";

    /// <summary>
    /// True only after a send succeeded. Because it starts false, the first message always
    /// connects, and any failure forces a reconnect on the next message.
    /// </summary>
    bool lastOp = false;

    /////////////////////////////////////////////////////////////////
    // Constructor  Create Receiver Sender and Channel objects
    public CommManager()
    {
      MySender = new MessageSender();
      MyReceiver = new MessageReceiver();
      channel = new TcpClientChannel("PeerClient", new BinaryClientFormatterSinkProvider());
    }
    ////////////////////////////////////////////////////////////
    // Set Up Client Channel and look for Remote Object
    private void setUpClient(string IP, string Port)
    {
      // Registering a channel that is already registered throws, so "PeerClient" must be
      // unregistered first, as shiftClientChannel does.
      ChannelServices.RegisterChannel(channel);
      activateRemoteObject(IP, Port);
    }
    /////////////////////////////////////////////////////////////
    // Register Remote Object
    private void activateRemoteObject(string IP, string Port)
    {
      // GetObject only builds a proxy and does not contact the peer, so an unreachable address
      // fails later, in sendMessage.
      MyRemote = (MessageReceiver)Activator.GetObject(
        typeof(MessageReceiver), "tcp://" + IP + ":" + Port + "/MessageReceiver");
    }
    /////////////////////////////////////////////////////////////
    // Dispose Channel from Client
    private bool disposeClientChannel()
    {
      try
      {
        // Every registered channel named "PeerClient" is removed; finding none still returns true.
        IChannel[] registredChannels = ChannelServices.RegisteredChannels;
        foreach (IChannel channel in registredChannels)
          if (channel.ChannelName == "PeerClient")
            ChannelServices.UnregisterChannel(channel);
      }
      catch
      {
        return false;
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Public API to Setup Server on Predefined Port 3247
    public bool setUpServer()
    {
      try
      {
        // SingleCall makes Remoting create a new MessageReceiver for each incoming call.
        TcpServerChannel serverChannel = new TcpServerChannel("PeerServer", 3247);
        ChannelServices.RegisterChannel(serverChannel);
        
        RemotingConfiguration.RegisterWellKnownServiceType(
          typeof(MessageReceiver), "MessageReceiver", WellKnownObjectMode.SingleCall);
      }
      catch{
        return false;
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Public API to Setup Server on Specific Port
    public bool setUpServer(int PortNum)
    {
      try
      {
        // The channel is named after the port, e.g. "4000" for port 4000, so that
        // disposeServerChannel can find it again by that name. The "PeerServer" channel from the
        // other overload is not matched that way.
        TcpServerChannel serverChannel = new TcpServerChannel(PortNum.ToString(), PortNum);
        ChannelServices.RegisterChannel(serverChannel);

        RemotingConfiguration.RegisterWellKnownServiceType(
          typeof(MessageReceiver), "MessageReceiver", WellKnownObjectMode.SingleCall);
      }
      catch
      {
        return false;
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Stop Server to free up TCP PortNumber
    public bool stopServer(int PortNum)
    {
      // Returns false only if unregistering threw; a port with no matching channel still returns
      // true.
      if (disposeServerChannel(PortNum))
        return true;
      return false;
    }
    /////////////////////////////////////////////////////////////
    // Dispose Channel from Server
    private bool disposeServerChannel(int PortNum)
    {
      try
      {
        IChannel[] registredChannels = ChannelServices.RegisteredChannels;
        foreach (IChannel channel in registredChannels)
          if (channel.ChannelName == PortNum.ToString())
            ChannelServices.UnregisterChannel(channel);
      }
      catch
      {
        return false;
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Thread Function.  Continuously Transfer Messages
    public void TF_XferMessage()
    {
      string Command = "";
      while (true)
      {
        Command = MessageSender.deQSendQ();

        // A malformed command becomes three "ErrorX!" parts, which validate_IP_Port_MsgFormat then
        // rejects.
        string[] input = splitIt(Command);
        newIP = input[0];
        newPort = input[1];
        Msg = input[2];

        // Invalid input is reported with its Msg part and never reaches the network; lastOp is
        // left unchanged.
        if (!validate_IP_Port_MsgFormat())
          reportToLocalMachine();
        else
        {
          // Reconnects only when the target differs from the registered one or the previous
          // operation failed, so two messages in a row to the same peer reuse the proxy.
          if (newIP != currentIP || newPort != currentPort || !lastOp)
          {
            if (!shiftClientChannel())
            {
              reportToLocalMachine();
              // Skips the send after a failed reconnect; the failure text set by
              // shiftClientChannel has just been reported.
              continue;
            }
          }
          sendMessage();
          reportToLocalMachine();
        }
      }
    }
    /////////////////////////////////////////////////////////////
    // Separate String Input Received from Message Sender Queue
    private string[] splitIt(string input)
    {
      try
      {
        Regex MsgSplitter = new Regex(":");
        string[] parts = MsgSplitter.Split(input, 3);
        if (parts.Length == 3)
          return parts;
      }
      catch
      {
      }
      string[] tempString = new string[3];
      tempString[0] = "ErrorX!";
      tempString[1] = "ErrorX!";
      tempString[2] = "ErrorX!";
      return tempString;
    }
    /////////////////////////////////////////////////////////////
    // Combine Input to form String to be sent thru Message Receiver
    private string combineThem(string a, string b, string c)
    {
      // Joins with ':' in the way splitIt separates, e.g. ("Message", "", "hi") gives
      // "Message::hi".
      return a + ":" + b + ":" + c;
    }
    /////////////////////////////////////////////////////////////
    // Validate IP address
    private bool validateIP(string IP)
    {
      try
      {
        // Any text IPAddress.Parse accepts passes; the parsed value is discarded.
        IPAddress.Parse(IP);
      }
      catch
      {
        return false;
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Validate Port Number
    private bool validatePortNum(string PortNum)
    {
      try
      {
        // Any text Int32.Parse accepts passes, e.g. "3247"; "abc" or "" fails.
        Int32.Parse(PortNum);
      }
      catch 
      { 
        return false; 
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Check for valid inputs in message
    private bool validate_IP_Port_MsgFormat()
    {
      // Checks run in order and stop at the first failure, so only one reason is reported.
      if (newIP == "ErrorX!")
      {
        status = "Failure";
        report = "Message Format NOT supported!";
        return false;
      }
      if (!validateIP(newIP))
      {
        status = "Failure";
        report = "Invalid IP!";
        return false;
      }
      if (!validatePortNum(newPort))
      {
        status = "Failure";
        report = "Invalid Port Number!";
        return false;
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Close Current Channel ans Shift to New Client Channel 
    private bool shiftClientChannel()
    {
      // The old registration must go before setUpClient registers the same channel object again.
      if (!disposeClientChannel())
      {
        status = "Failure";
        report = "Internal Communication in local machine!";
        lastOp = false;
        return false;
      }
      try
      {
        setUpClient(newIP, newPort);
        // The current target is recorded only after setUpClient returned without throwing.
        currentIP = newIP;
        currentPort = newPort;
      }
      catch
      {
        status = "Failure";
        report = "Setting up Connection Failed!";
        lastOp = false;
        return false;
      }
      return true;
    }
    /////////////////////////////////////////////////////////////
    // Send message to remote machine via Client Channel
    private bool sendMessage()
    {
      try
      {
        // The peer receives "Message::" followed by the text.
        string Message = combineThem("Message", "", Msg);
        // Connection or activation errors from the proxy surface here and are caught below.
        MyRemote.enQReceiveQ(Message);
        status = "Success";
        report = "Message Successfully sent to " + newIP + "-" + newPort;
        lastOp = true;
        return true;
      }
      catch
      {
        status = "Failure";
        report = "Remote Activation Failure!";
        lastOp = false;
        return false;
      }
    }
    /////////////////////////////////////////////////////////////
    // Send status of message transfer to Message Receiver of 
    // local machine
    private void reportToLocalMachine() 
    {
      string Message = combineThem(status, report, Msg);
      MyReceiver.enQReceiveQ(Message);
    }
  }
}
