using System;
using System.Collections;
using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.Component.MoChat
{
	/// <summary>
	/// Contact Manager
	/// </summary>
public class SearchResultDataManager
{
	#region Member variables
	
	private ArrayList fContactMap;

	/// <summary>
	/// maps the UIR ID of each contact to its account name
	/// </summary>
	private Hashtable fNameIDMap;
	#endregion
		
	#region Properties
	
	/// <summary>
	/// the underlying list of contacts; callers should not change it directly
	/// </summary>
	public ArrayList Contacts
	{
		get { return fContactMap; }
	}
	
	public object SyncRoot
	{
		get { return fContactMap.SyncRoot;}
	}
	#endregion

	/// <summary>
	/// Default constructor
	/// </summary>
	public SearchResultDataManager()
	{
		fContactMap = new ArrayList();
		fNameIDMap = new Hashtable( 20 );
	}
	
	/// <summary>
	/// Get chat contact with the given contact id
	/// </summary>
	/// <param name="contactID">UIR id</param>
	/// <returns>null if chat contact does not exist</returns>
	public MoContact GetContact( int contactID )
	{
		lock( SyncRoot )
		{
			if( HasContact( contactID ) )
			{
				foreach( MoContact chatUIR in fContactMap )
				{
					if( chatUIR.UirID == contactID )
						return chatUIR;
				}
				
				return null;
			}
			else
				return null;
		}
	}
	/// <summary>
	/// Returns if a chat contact with the given contactIDexists in the contact manager.
	/// </summary>
	/// <param name="contactID">UIR ID</param>
	/// <returns>true if the chat contact exists, false otherwise</returns>
	public bool HasContact( int contactID )
	{
		return fNameIDMap.ContainsKey( contactID );
	}

	/// <summary>
	/// adds a MoContact if no contact with the same UIR ID exists yet.
	/// </summary>
	/// <param name="chatUIR">the MoContact</param>
	public void AddContactTemp(MoContact chatUIR)
	{
		lock(SyncRoot)
		{
			if( ! fNameIDMap.ContainsKey(chatUIR.UirID) )
			{
				fContactMap.Add(chatUIR);
				fNameIDMap.Add(chatUIR.UirID, chatUIR.AccntName);
			}
		}
	}
	
	/// <summary>
	/// will update contact if contact is existing otherwise add it.
	/// </summary>
	/// <param name="chatUIR"></param>
	public void AddOrUpdateContactTemp(MoContact chatUIR)
	{
		lock(SyncRoot)
		{
			if( fNameIDMap.ContainsKey( chatUIR.UirID ) )
			{
				//update info
				int index = fContactMap.IndexOf(chatUIR);
				
				((MoContact)fContactMap[index]).ChatCnctAdapter.MergeChange(chatUIR.ChatCnctAdapter);
				
				if(((MoContact)fContactMap[index]).IsUIRIDValid 
					&& ! fNameIDMap.ContainsKey(((MoContact)fContactMap[index]).UirID) )
				{
					fNameIDMap.Add(((MoContact)fContactMap[index]).UirID, ((MoContact)fContactMap[index]).AccntName);
				}
			}
			else
			{
				AddContactTemp( chatUIR );
			}
		}
	}
	
	/// <summary>
	/// clear temp search contacts
	/// </summary>
	public void RemoveAllContactsTemp()
	{
		lock(SyncRoot)
		{
			fContactMap.Clear();
			fNameIDMap.Clear();
		}
	}
}
}
