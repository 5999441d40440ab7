/*
 * Buffers outgoing text messages in one static queue for the whole process. Any code adds them one
 * at a time or in batches, and a consumer takes them out, waiting until at least one is there.
 * Every access locks the queue object.
 */
using System;
using System.Collections;
using System.Threading;

namespace Communication
{
  public class MessageSender
  {
    /// <summary>
    /// Shared by all the methods and used as their lock, so callers need no lock of their own.
    /// </summary>
    private static Queue SendQ = new Queue();
    // enQ Methods
    public static bool enQSendQ(string Msg)
    {
      Monitor.Enter(SendQ);
      try
      {
        SendQ.Enqueue(Msg);
        return true;
      }
      catch 
      { 
        return false;
      }
      finally
      {
        Monitor.Exit(SendQ);
      }
    }

    /// <summary>
    /// The batch goes in under one lock and stays in order. A null array ends in false.
    /// </summary>
    public static bool enQSendQ(string[] MsgArray)
    {
      Monitor.Enter(SendQ);
      try
      {
        for (int Index =0; Index < MsgArray.Length; Index++)
        SendQ.Enqueue(MsgArray[Index]);
        return true;
      }
      catch
      {
        return false;
      }
      finally
      {
        Monitor.Exit(SendQ);
      }
    }
    // deQ Methods
    public static string deQSendQ()
    {
      Monitor.Enter(SendQ);
      try
      {
        // The count is checked under the lock, and Wait gives the lock up while it sleeps.
        while (SendQ.Count == 0)
          Monitor.Wait(SendQ, 100);
        return (string)SendQ.Dequeue();
      }
      catch 
      { 
        return "ErrorX!"; 
      }
      finally
      {
        Monitor.Exit(SendQ);
      }
    }

    public static string[] deQSendQ(int Num)
    {
      // A negative Num throws here, before the lock is taken. A Num of zero returns an empty
      // array, but only once a message is queued, since the wait comes first.
      string[] MsgArray = new string[Num];
      int Index = 0;
      Monitor.Enter(SendQ);
      try
      {
        while (SendQ.Count == 0)
          Monitor.Wait(SendQ, 100);
        for (; Index < Num; Index++)
          MsgArray[Index] = (string)SendQ.Dequeue();
      }
      catch
      {
        // Only the places past the last message taken are marked as errors.
        for (; Index < Num; Index++)
          MsgArray[Index] = "ErrorX!";
      }
      finally
      {
        Monitor.Exit(SendQ);
      }
      return MsgArray;
    }
  }

} 
