/*
 * Keeps the open chat sessions in insertion order, and maps each session to its view and each
 * contact to its session. AddSession and RemoveSession change all three collections together under
 * the session list's SyncRoot, so a session, its view and its contact entry are added and removed
 * as a unit. The bulk removals loop over a copy because RemoveSession shrinks the list while they
 * run. Lookups by index, contact or session return null when nothing matches.
 */
using System;
using System.Collections;

namespace Brinora.Telvonex.Component.Chat
{
  public class ChatSessionManager
  {
    private ArrayList fChatSessions;
    public IList Sessions { get { return fChatSessions; } }

    private Hashtable fContactSessionMap;
    private Hashtable fSessionViewMap;
    /// <summary>
    /// Counted from the view map, which AddSession and RemoveSession keep the same size as the
    /// session list.
    /// </summary>
    public int Count { get { return fSessionViewMap.Count; } }

    public object SyncRoot { get { return fChatSessions.SyncRoot; } }

    private Component fComponent;

    public ChatSessionManager(Component component)
    {
      fComponent = component;
      fChatSessions = new ArrayList(20);
      fContactSessionMap = new Hashtable(20);
      fSessionViewMap = new Hashtable(20);
    }

    public ChatSessionView ChatViewAt(int idx)
    {
      // Only the upper bound is tested: with 3 sessions, idx 3 returns null.
      if ( idx < Count )
        return (ChatSessionView)fSessionViewMap[fChatSessions[idx]];
      else
        return null;
    }

    public ChatSession SessionAt(int idx)
    {
      if ( idx < Count )
        return (ChatSession)fChatSessions[idx];
      else
        return null;
    }

    public void AddSession(ChatSession session)
    {
      lock ( SyncRoot )
      {
        // A session that is already held is skipped. Hashtable.Add throws on a duplicate key, so
        // its contact must not already map to another session.
        if ( ! fSessionViewMap.ContainsKey(session) )
        {
          ChatSessionView chatView = new ChatSessionView(fComponent, session);
          fChatSessions.Add(session);
          fSessionViewMap.Add(session, chatView);
          fContactSessionMap.Add(session.Contact, session);
        }
      }
    }

    public void RemoveSession(ChatSession session)
    {
      lock ( SyncRoot )
      {
        if ( fSessionViewMap.ContainsKey(session) )
        {
          ChatSessionView chatView = GetChatView(session);
          fChatSessions.Remove(session);
          fSessionViewMap.Remove(session);
          fContactSessionMap.Remove(session.Contact);
          // The session is closed only after it has left all three collections.
          session.Close();
        }
      }
    }

    public void RemoveAllSession()
    {
      // RemoveSession removes from fChatSessions, so the loop walks a snapshot copy rather than
      // the live list.
      Object[] sessions = new Object[fChatSessions.Count];
      fChatSessions.CopyTo(sessions);
      for ( int i = 0; i < sessions.Length; i++ )
      {
        RemoveSession((ChatSession)sessions[i]);
      }
    }

    public void RemoveAccountSessions(ChatAccount accnt)
    {
      Object[] sessions = new Object[fChatSessions.Count];
      fChatSessions.CopyTo(sessions);
      for ( int i = 0; i < sessions.Length; i++ )
      {
        ChatSession session = (ChatSession)sessions[i];
        // Accounts are compared by reference, so only sessions holding this exact account object
        // are removed.
        if ( session.Account == accnt )
        {
          RemoveSession(session);
        }
      }
    }

    public void SetSessionOffline(ChatAccount accnt)
    {
      int i;
      lock ( SyncRoot )
      {
        // Sessions are only marked OFFLINE here; they stay in the manager along with their views.
        for ( i = 0; i < Sessions.Count; i++ )
          if ( SessionAt(i).Account == accnt )
            SessionAt(i).Status = SessionStatus.OFFLINE;
      }
    }

    public void SetSessionOffline()
    {
      int i;
      lock ( SyncRoot )
      {
        for ( i = 0; i < Sessions.Count; i++ )
        {
          SessionAt(i).Status = SessionStatus.OFFLINE;
        }
      }
    }

    public bool HasSession(ChatContact toContact)
    {
      return fContactSessionMap.ContainsKey(toContact);
    }

    public bool HasSession(ChatSession session)
    {
      return fSessionViewMap.ContainsKey(session);
    }

    public ChatSession GetSession(ChatContact toContact)
    {
      if ( fContactSessionMap.ContainsKey(toContact) )
      {
        return (ChatSession)(fContactSessionMap[toContact]);
      }
      else
      {
        return null;
      }
    }

    public ChatSessionView GetChatView(ChatSession session)
    {
      if ( fSessionViewMap.ContainsKey(session) )
      {
        return (ChatSessionView)(fSessionViewMap[session]);
      }
      else
      {
        return null;
      }
    }

    public ChatSessionView GetChatView(ChatContact toContact)
    {
      if ( fContactSessionMap.ContainsKey(toContact) )
      {
        // The view is found in two steps: contact to session, then session to view.
        return (ChatSessionView)(fSessionViewMap[fContactSessionMap[toContact]]);
      }
      else
      {
        return null;
      }
    }
  }
}
