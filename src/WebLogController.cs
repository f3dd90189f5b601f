/*
 * Web controller registered as log that buffers recent log events and chat lines from callbacks
 * subscribed in its constructor. It serves them through debug and chat. Each buffer holds at most
 * 301 entries and drops the oldest first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;
using LitJson;
using LibNoise.Unity;

[SingletonSet("web", "log")]
public class WebLogController : WebController
{
  /// <summary>
  /// Increasing index given to each log event; callers pass the last index they saw to debug.
  /// </summary>
  int lastIndex = 0;
  LinkedList<LogEvent> logs = new LinkedList<LogEvent>();
  LinkedList<string> chats = new LinkedList<string>();

  public WebLogController() : base()
  {
    Logmister.logCallback += LogCallback;
    ChatNet.chatCallback += ChatCallback;
  }

  void ChatCallback(string line)
  {
    // The count is checked before adding, so the list grows to 301 and then stays there.
    if (chats.Count > 300)
    {
      chats.RemoveFirst();
    }

    chats.AddLast(line);
  }
  
  void LogCallback(string condition, string stackTrace, LogType type)
  {
    if (logs.Count > 300)
    {
      logs.RemoveFirst();
    }

    // Stack traces are not kept; only the condition and the log type are stored.
    logs.AddLast(new LogEvent()
    {
      index = lastIndex++,
      condition = condition,
      stackTrace = string.Empty,
      type = type
    });
  }

  public string debug(Dictionary<string, string> inputData, int indexStart)
  {
    List<LogEvent> toSend = new List<LogEvent>();
    // Walks back from the newest entry and stops at the first index not above indexStart, so
    // results come newest first. With indices 3..8 and indexStart 5, it returns 8, 7, 6.
    for (LinkedListNode<LogEvent> node = logs.Last; node != null; node = node.Previous)
    {
      LogEvent evt = node.Value;
      if (evt.index <= indexStart)
      {
        break;
      }
      else
      {
        toSend.Add(node.Value);
      }
    }

    return JsonMapper.ToJson(new WebResult()
    {
      successful = true,
      result = toSend
    });
  }

  public string chat(Dictionary<string,string> inputData)
  {
    WebResult result = new WebResult();
    result.successful = true;
    // Copies every buffered chat line, oldest first.
    result.result = new List<string>(chats);

    return JsonMapper.ToJson(result);
  }
}
