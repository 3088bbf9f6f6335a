using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class ConversationData
{
	/// <summary>The template used with this conversation</summary>
	public DDialogTemplate Template;
	/// <summary>The event dialog speakers</summary>
	public Instance[] Instances;

	[System.Serializable]
	public class Instance
	{
		/// <summary>Who is this dialog instance from</summary>
		public DCharacterVariant Character;
		/// <summary>The dialog text</summary>
		[Multiline] public string Text;
	}

	public override string ToString()
	{
		string str = string.Empty;
		for (int i = 0; i < Instances.Length; i++)
			str += Instances[i].Text + "\n";
		return str;
	}
}


public class Conversation : MonoBehaviour
{
	public enum IndexTypes
	{
		/// <summary>Keep track of the last picked option</summary>
		Chronological,
		/// <summary>Use a custom index counter</summary>
		Index,
	}


	/// <summary>Extracts a conversation</summary>
	public virtual ConversationData Select() { return null; }
	/// <summary>Gets if this conversation could yield the given dialog</summary>
	public virtual bool Contains(ConversationData conv) { return false; }


	[ContextMenu("Show name")]
	public void ShowName() { Debug.Log(GetAssetName()); }

	/// <summary>Gets the hierachy name folder structure name</summary>
	public string GetPathName()
	{
		// Get parent path
		string folderName = name;
		// Walks up until a parent holding a Coordinator, adding each parent name as a prefix
		// unless the name already starts with it, e.g. "A" under "Shop" gives "ShopA".
		for (Transform parent = transform.parent; parent != null && parent.GetComponent<Coordinator>() == null; parent = parent.parent)
		{
			if (!folderName.StartsWith(parent.name))
				folderName = parent.name + folderName;
		}
		return folderName;
	}
	/// <summary>Gets a dialog asset name</summary>
	protected string GetAssetName()
	{
		// Get asset name
		string folderName = GetPathName();
		string filePath = "Assets/UI/Dialog/ENGText/" + folderName + ".txt";
		return filePath;
	}

	/// <summary>Reads this dialog from a file</summary>
	public virtual void ReadFromFile() { Debug.LogError("Attempted to update " + this + " from file"); }
}

[ExecuteInEditMode]
public class ConversationInstance : Conversation
{
	//--Properties (Set in Inspector)
	/// <summary>The available conversation</summary>
	public ConversationData Conversation;
	
	//--Methods (Private)
	public override ConversationData Select() { return Conversation; }
	public override bool Contains(ConversationData conv)
	{
		if (Conversation == conv)
			return true;

		return base.Contains(conv);
	}
}

public class ConversationOnce : ConversationInstance
{
	// Counter to only allow one execution
	public string Counter;
	// The allowed count
	public int Count;

	public void Awake()
	{
	}
	public override ConversationData Select()
	{
		Game game = Scene.Instance.Game;
		// Returns nothing once the counter reaches Count; otherwise sets it straight to Count, so
		// it yields at most once however large Count is.
		int c = game.Coordinator.GetCounter(Counter);
		if (c >= Count)
			return null;

		game.Coordinator.SetCounter(Counter, Count);
		return base.Select();
	}
	public override bool Contains(ConversationData conv) { return base.Contains(conv); }
}

public class ConversationSet : Conversation
{
	public enum Orders
	{
		/// <summary>One for first prestige, two for second, etc</summary>
		PrestigeOnce,
		/// <summary>A random one will be chosen</summary>
		Random,
		/// <summary>Ordered on each selection</summary>
		Ordered,
	}

	//--Properties (Set in Inspector)
	/// <summary>The possible inner conversations</summary>
	public Conversation[] Conversations;
	/// <summary>The conversation to use when there are no more dialog options remaining</summary>
	public Conversation Fallback;
	/// <summary>Should this use modulo to select the index</summary>
	public bool Loop;

	public Orders Order = Orders.Ordered;
	private int selectCount = 0;

	//--Methods (Private)
	public override ConversationData Select()
	{
		int index = -1;
		switch (Order)
		{
			case Orders.PrestigeOnce:
				int prestigeCount = Scene.Instance.Game.Stats.PrestigeCount;
				// Catches up with prestiges that happened in between, so a dialog is given only if
				// exactly this prestige number is still unused; afterwards selectCount passes it
				// and further calls get -1.
				if (selectCount < prestigeCount)
					selectCount = prestigeCount;
				index = (prestigeCount == selectCount) ? prestigeCount : -1;
				break;
			case Orders.Random:
				index = Random.Range(0, Conversations.Length);
				break;
			case Orders.Ordered:
				index = selectCount;
				break;
		}

		// Update count
		if (index >= 0)
			selectCount++;

		// Select valid entry
		if (Loop && index >= Conversations.Length)
			index %= Conversations.Length;
		Conversation selected = (index >= 0 && index < Conversations.Length) ? Conversations[index] : null;
		// Inactive also counts as missing
		if (selected != null && !selected.isActiveAndEnabled)
			selected = null;
		// Select fallback
		if (selected == null)
			selected = Fallback;

		// Output
		if (selected is ConversationSet)
			return ((ConversationSet)selected).Select();
		// Nested sets and other conversations are both resolved through their own Select, and a
		// null fallback yields null.
		return (selected != null) ? selected.Select() : null;
	}

	/// <summary>Gets if this conversation could yield the given dialog</summary>
	public override bool Contains(ConversationData conv)
	{
		// Check if dialog is in inner two out
		for (int c = 0; c < Conversations.Length; c++)
		{
			if (Conversations[c].Contains(conv))
				return true;
		}
		if (Fallback != null && Fallback.Contains(conv))
			return true;

		return base.Contains(conv);
	}
	
	//--Methods (Unity Implementation Methods)
	public static void Serialize(Serializer serializer, ConversationSet set)
	{
		// The count is stored as one byte, so values above 255 wrap when saved.
		byte selectC = (byte)(set != null ? set.selectCount : 0);
		selectC = serializer.SerializeInline(selectC);
		if (set != null)
			set.selectCount = selectC;
	}
}

public class ConversationSetInline : Conversation
{
	//--Properties (Set in Inspector)
	/// <summary>The editor spawn default</summary>
	public DDialogTemplate DefaultTemplate;
	/// <summary>The possible inner conversations</summary>
	public ConversationData[] Conversations;
	/// <summary>The conversation to use when there are no more dialog options remaining</summary>
	public Conversation Fallback;
	/// <summary>Should this use modulo to select the index</summary>
	public bool Loop;

	public Orders Order = Orders.Ordered;
	private int selectCount = 0;

	//--Methods (Private)
	public override ConversationData Select()
	{
		int index = -1;
		switch (Order)
		{
			case Orders.Ordered:
				index = selectCount;
				break;
			case Orders.Random:
				index = Random.Range(0, Conversations.Length);
				break;
			case Orders.Recreation:
				index = Scene.Instance.Game.Stats.PrestigeCount;
				break;
		}

		// Update count
		selectCount++;
		return Select(index);
	}
	public ConversationData Select(int index)
	{
		// Select valid entry
		if (Loop && index >= Conversations.Length)
			index %= Conversations.Length;
		ConversationData selected = (index >= 0 && index < Conversations.Length) ? Conversations[index] : null;
		// Select fallback
		if (selected == null && Fallback != null)
			selected = Fallback.Select();

		// Output
		if (selected != null && selected.Template == null)
			selected.Template = this.DefaultTemplate;
		return selected;
	}

	/// <summary>Gets if this conversation could yield the given dialog</summary>
	public override bool Contains(ConversationData conv)
	{
		// Check if dialog is in inner two out
		if (System.Array.IndexOf(Conversations, conv) >= 0)
			return true;
		if (Fallback != null && Fallback.Contains(conv))
			return true;

		return base.Contains(conv);
	}

	//--Methods (Unity Implementation Methods)
	public static void Serialize(Serializer serializer, ConversationSetInline set)
	{
		// Stored as one byte; counts above 255 wrap.
		byte selectC = (byte)(set != null ? set.selectCount : 0);
		selectC = serializer.SerializeInline(selectC);
		if (set != null)
			set.selectCount = selectC;
	}

	public enum Orders
	{
		/// <summary>One for first prestige, two for second, etc</summary>
		Recreation,
		/// <summary>A random one will be chosen</summary>
		Random,
		/// <summary>Ordered on each selection</summary>
		Ordered,
	}
}
