/*
 * Holds incoming text messages in one queue for the whole process. Callers add messages through
 * instance methods, which remote clients can reach through a proxy because the class derives from
 * MarshalByRefObject. Local code takes messages out through static methods that wait for at least
 * one message. Every access locks the queue object.
 */
using System;
using System.Collections;
using System.Threading;

namespace Communication
{
  public class MessageReceiver : MarshalByRefObject
  {
    /// <summary>
    /// Static, so every instance and the static take methods share this one queue, which is also
    /// the lock object.
    /// </summary>
    private static Queue ReceiveQ = new Queue();
    
    // en Queue Methods
    public bool enQReceiveQ(string Msg)
    {
      Monitor.Enter(ReceiveQ);
      try
      {
        ReceiveQ.Enqueue(Msg);
        return true;
      }
      catch
      {
        return false;
      }
      finally
      {
        Monitor.Exit(ReceiveQ);
      }
    }

    /// <summary>
    /// The whole batch goes in under one lock, so other writers can't break it up. A null array
    /// ends in false.
    /// </summary>
    public bool enQReceiveQ(string[] MsgArray)
    {
      Monitor.Enter(ReceiveQ);
      try
      {
        for (int Index = 0; Index < MsgArray.Length; Index++)
          ReceiveQ.Enqueue(MsgArray[Index]);
        return true;
      }
      catch
      {
        return false;
      }
      finally
      {
        Monitor.Exit(ReceiveQ);
      }
    }
    // deQ Methods
    public static string deQReceiveQ()
    {
      // The 100 ms timeout makes the loop check the count again at that interval while no message
      // is queued.
      Monitor.Enter(ReceiveQ);
      try
      {
        // The count is checked under the lock, and Wait gives the lock up while it sleeps.
        while (ReceiveQ.Count == 0)
          Monitor.Wait(ReceiveQ, 100);
        return (string)ReceiveQ.Dequeue();
      }
      catch
      {
        return "ErrorX!";
      }
      finally
      {
        Monitor.Exit(ReceiveQ);
      }
    }

    public static string[] deQReceiveQ(int Num)
    {
      string[] MsgArray = new string[Num];
      int Index = 0;
      Monitor.Enter(ReceiveQ);
      try
      {
        while (ReceiveQ.Count == 0)
          Monitor.Wait(ReceiveQ, 100);
        // After the wait, only one message is sure to be there. With Num 3 and two messages
        // queued, the third Dequeue throws and the catch fills that last place.
        for (; Index < Num; Index++)
          MsgArray[Index] = (string)ReceiveQ.Dequeue();
      }
      catch
      {
        // Only the places past the last message taken are marked as errors.
        for (; Index < Num; Index++)
          MsgArray[Index] = "ErrorX!";
      }
      finally
      {
        Monitor.Exit(ReceiveQ);
      }
      return MsgArray;
    }
  }
}
