using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine.Assertions;

namespace Cyrotor.Unity.AI
{
	/// <summary>
	/// Represent a col of messages in which multiple systems can interceot each other with incomming message.
	/// </summary>
	/// <typeparam name="TID">Type of the identifier of the <see cref="BlackboardMessage{T}.LayerID"/> property</typeparam>
	/// <typeparam name="TMsg">Type of the messages handled by this <see cref="Blackboard{TID,TMsg}"/>.</typeparam>
	public class Blackboard<TID, TMsg> : IXmlSerializable where TMsg : BlackboardMessage<TID>
	{
		#region Fields

		/// <summary>
		/// Represents an invalid ID for messages.
		/// </summary>
		public const ulong InvalidMessageID = 0UL;

		/// <summary>
		/// Dictionary that contains lists of message by ID.
		/// </summary>
		private readonly Dictionary<TID, List<TMsg>> blackboard = new Dictionary<TID, List<TMsg>>();

		/// <summary>
		/// Dictionary of all messages by ID.
		/// </summary>
		private readonly Dictionary<ulong, TMsg> messages = new Dictionary<ulong, TMsg>();

		/// <summary>
		/// List of all the outdated message, tmp buffer only.
		/// </summary>
		private readonly List<TMsg> outdatedMessages = new List<TMsg>();
		/// <summary>
		/// Ids start at 1 because 0 is InvalidMessageID, and GetMessage throws on 0. Only
		/// AddMessage and ReadXml change this counter; Clear resets it to 1.
		/// </summary>
		private ulong nextMessageId = 1UL;

		#endregion
		#region Constructors

		/// <constructor-summary>
		/// Initializes a new instance of the <see cref="Blackboard{TID, TMsg}"/> class.
		/// </constructor-summary>
		public Blackboard()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Deserializes the data from a stream to initialize properties and fields of instances
		/// </summary>
		/// <param name="reader">The <see cref="reader"/> used to read the XML from the stream.</param>
		public virtual void ReadXml(XmlReader reader)
		{
			reader.ReadStartElement();
			// The counter is restored before the messages, so ids handed out after a load continue
			// past the saved ones instead of colliding with them.
			nextMessageId = reader.ReadElementString<ulong>("NextMessageId");

			// Count is read from the Messages element before entering it, and the loop below
			// expects exactly that many child elements.
			int count = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("Messages");
			for (int i = 0; i < count; i++)
			{
				// Each child records its runtime type, which is instantiated through its
				// parameterless constructor before being filled from the XML.
				string attribute = reader.GetAttribute("AssemblyQualifiedName");
				if (attribute != null)
				{
					Type type = Type.GetType(attribute);
					if (type != null)
					{
						TMsg msg = Activator.CreateInstance(type) as TMsg;
						if (msg != null)
						{
							// The message keeps the saved ID from its XML rather than getting a
							// new one, so ids stored elsewhere still resolve after a load.
							reader.ReadElementSerializable(ref msg);
							RegisterMessage(msg);
							continue;
						}
					}
				}

				// A message whose type cannot be resolved or is not a TMsg is logged and its
				// element skipped, so the loop still consumes exactly one element per iteration.
				Diagnostics.LogError("Blackboard can't deserialize a message of type {0}", attribute);
				reader.Skip();
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Serializes the data from fields and properties of an object to a stream.
		/// </summary>
		/// <param name="writer">The <see cref="writer"/> used to write XML on the stream.</param>
		public virtual void WriteXml(XmlWriter writer)
		{
			// Written without a start element of its own, so ReadXml's opening ReadStartElement
			// consumes the enclosing element written by the caller.
			writer.WriteElementString("NextMessageId", this.nextMessageId);

			writer.WriteStartElement("Messages");
			// The count is written before the messages so the reader knows how many children to
			// read.
			writer.WriteAttributeString("Count", this.messages.Count);
			foreach (var message in this.messages.Values)
			{
				IXmlSerializable serializable = message;
				writer.WriteElementSerializable(ref serializable);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Add a message to be handled in the next decisions loops.
		/// </summary>
		/// <param name="message">Message to add to the blackboard.</param>
		/// <returns>The message id</returns>
		/// <remarks>
		/// # It is impossible to remove a message during a decision cycle.
		/// # But you can change it's <see cref="BlackboardMessage{T}.TimeOut"/> property to get a similar result since
		/// # it will be removed at the begining of the next cycle.
		/// <para>
		/// Process Workflow is :
		/// ---------------------
		/// - Init :
		///		- Register handlers &lt;- HandlerLayer#1, HandlerLayer#2 and HandlerLayer#3
		///		- Add messages	&lt;- Msg#1.LayerID = HandlerLayer#1, Msg#2.LayerID = HandlerLayer#2, Msg#3.LayerID = HandlerLayer#3
		/// </para>
		/// <para>
		/// -> Loop Begin <--
		///		- Handle
		///			- Handler#1.TreaMessage -> iterate all messages of HandlerLayer#1 and treat them
		///			- Handler#2.TreaMessage -> iterate all messages of HandlerLayer#2 and treat them
		///			- Handler#3.TreaMessage -> iterate all messages of HandlerLayer#3 and treat them
		///		- Tick all messages
		///		- Check TimeOut of all messages
		///		<-- Loop End ->
		/// </para>
		/// </remarks>
		/// <seealso cref="CancelMessage(ulong)"/>
		/// <seealso cref="CancelMessage(TMsg)"/>
		public ulong AddMessage(TMsg message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			// The id is assigned before registration because RegisterMessage keys the global
			// dictionary by message.ID.
			message.ID = this.nextMessageId;
			this.RegisterMessage(message);

			// Incremented only after registration succeeds, so a throw on a null LayerID does not
			// use up an id.
			this.nextMessageId += 1UL;
			return message.ID;
		}

		/// <summary>
		/// Cancel a specified message but keep it's score and layer state.
		/// </summary>
		/// <param name="messageID">ID of the message to remove</param>
		public bool CancelMessage(ulong messageID)
		{
			TMsg message = this.GetMessage(messageID);
			if (message == null)
			{
				return false;
			}

			// An unknown id returns false here rather than throwing, although a zero id still
			// throws from GetMessage.
			return this.CancelMessage(message);
		}

		/// <summary>
		/// Cancel a specified message but keep it's score and layer state.
		/// </summary>
		public virtual bool CancelMessage(TMsg message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			// A message holding the invalid id is not on any board, so there is nothing to cancel.
			if (message.ID == InvalidMessageID)
			{
				return false;
			}

			// Tick removes a message whose TimeOut is already 0 or less, so a value of 0 makes the
			// message be removed at the next tick. Canceled() is not called here.
			message.TimeOut = 0; // <- make it die at next step

			return true;
		}

		public void Clear()
		{
			// Each message is released before the tables are emptied, and the id counter restarts
			// at 1.
			foreach (TMsg msg in this.messages.Values)
			{
				if (msg != null)
				{
					msg.Release();
				}
			}
			this.messages.Clear();
			this.outdatedMessages.Clear();
			this.blackboard.Clear();
			this.nextMessageId = 1UL;
		}

		/// <summary>
		/// Find first message exposing the specified name.
		/// </summary>
		/// <typeparam name="T">Expected message class.</typeparam>
		public T FindFirst<T>(TID layerID) where T : TMsg
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			// Any lookup on an unknown layer creates an empty list for it, so reads also add
			// layers to the dictionary.
			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			for (int i = 0; i < this.blackboard[layerID].Count; ++i)
			{
				if (!(this.blackboard[layerID][i] is T))
				{
					continue;
				}

				T result = this.blackboard[layerID][i] as T;
				return result;
			}

			return null;
		}

		/// <summary>
		/// Find first message exposing the specified name.
		/// </summary>
		/// <typeparam name="T">Expected message class.</typeparam>
		public T FindFirst<T>(TID layerID, Predicate<T> filter) where T : TMsg
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}

			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			for (int i = 0; i < this.blackboard[layerID].Count; ++i)
			{
				if (!(this.blackboard[layerID][i] is T))
				{
					continue;
				}

				T message = this.blackboard[layerID][i] as T;
				if (filter(message))
				{
					return message;
				}
			}

			return null;
		}

		/// <summary>
		/// Each message is given a new id from this board. The source board still keeps the same
		/// message objects, so after this both boards refer to them.
		/// </summary>
		public void Merge(Blackboard<TID, TMsg> blackboard)
		{
			if (blackboard == null)
				throw new ArgumentNullException("blackboard");

			foreach (TMsg message in blackboard.messages.Values)
			{
				this.AddMessage(message);
			}
		}

		/// <summary>
		/// Returns the specified message.
		/// </summary>
		/// <param name="messageID">ID of the message to retrieve</param>
		/// <returns>the message or null if no message have this ID</returns>
		public TMsg GetMessage(ulong messageID)
		{
			// Zero is reserved as the invalid id and is rejected here, while TryGetMessage returns
			// false for it.
			if (messageID == 0UL)
			{
				throw new ArgumentOutOfRangeException("messageID");
			}

			if (!this.messages.ContainsKey(messageID))
			{
				return null;
			}

			return this.messages[messageID];
		}

		/// <summary>
		/// Enumerates all the messages of type T attached to the specified layer.
		/// </summary>
		/// <param name="layerID">Layer the messages are attached to.</param>
		/// <returns>An <see cref="IEnumerator{T}"/> to iterate the results.</returns>
		/// <exception cref="System.ArgumentNullException">If the <paramref name="layerID"/> parameter is null.</exception>
		public IEnumerable<T> GetMessages<T>(TID layerID) where T : TMsg
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			// Lazily filtered over the live list, so removals made before the enumeration finishes
			// can break it.
			return this.blackboard[layerID].OfType<T>();
		}

		/// <summary>
		/// Enumerates all the messages of type T attached to the specified layer that fit the specified filter.
		/// </summary>
		/// <param name="layerID">Layer the messages are attached to.</param>
		/// <param name="filter">Filter to apply to the enumeration</param>
		/// <returns>An <see cref="IEnumerator{T}"/> to iterate the results.</returns>
		/// <exception cref="System.ArgumentNullException">If the <paramref name="layerID"/> parameter is <c>null</c>.</exception>
		public IEnumerable<T> GetMessages<T>(TID layerID, Func<T, bool> filter) where T : TMsg
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			// This is an iterator, so the null checks and the layer creation run only when
			// enumeration starts, not when the method is called. A null filter is not checked and
			// throws on the first matching message.
			for (int i = 0; i < this.blackboard[layerID].Count; ++i)
			{
				if (!(this.blackboard[layerID][i] is T))
				{
					continue;
				}

				T message = this.blackboard[layerID][i] as T;
				if(filter(message))
				{
					yield return message;
				}
			}
		}

		/// <summary>
		/// Get the first message that matches the specified filter and message type.
		/// </summary>
		/// <typeparam name="T">Message type to retrieve.</typeparam>
		/// <param name="layerID">Layer ID to search the message in.</param>
		/// <param name="filter">Filter delegate.</param>
		/// <returns>The first message of type <typeparamref name="T"/> that matches the filter or <c>null</c> if no message has been found.</returns>
		public T GetFirstMessage<T>(TID layerID, Func<T, bool> filter) where T : TMsg
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			for (int i = 0; i < this.blackboard[layerID].Count; ++i)
			{
				if (!(this.blackboard[layerID][i] is T))
				{
					continue;
				}

				T message = this.blackboard[layerID][i] as T;
				if (filter(message))
				{
					return message;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a <see cref="List{TMsg}"/> of all the messages attached to the specified layer id.
		/// </summary>
		/// <param name="layerID">Layer id the messages are attached to.</param>
		/// <returns>A <see cref="List{TMsg}"/> all the messages attached to the specified layer id or an empty list of no message has been attached to the specified layer.</returns>
		public List<TMsg> GetMessages(TID layerID)
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			// The stored list itself is returned, so callers that change it change the board's
			// layer directly.
			return this.blackboard[layerID];
		}

		/// <summary>
		/// Returns the messages attached to the specified layer id that match the specified filter.
		/// </summary>
		/// <param name="layerID">Layer id the messages are attached to.</param>
		/// <param name="filter">Filter to apply to the messages.</param>
		/// <exception cref="System.ArgumentNullException">if the <paramref name="layerID"/> parameter is <c>null</c>.</exception>
		/// <returns>A <see cref="List{TMsg}"/> all the matching messages attached to the specified layer id or an empty list of no matching messages has been attached to the specified layer.</returns>
		public List<TMsg> GetMessages(TID layerID, Func<TMsg, bool> filter)
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			// FindAll returns a new list, so changes to the result do not affect the board.
			return this.blackboard[layerID].FindAll(match => filter(match));
		}

		/// <summary>
		/// Gets a value indicating the if there is any message attached to the specified layer that is of the specified message type.
		/// </summary>
		/// <typeparam name="T">Message type to test.</typeparam>
		/// <param name="layerID">The layer ID the message is attached to.</param>
		/// <returns><c>true</c> if a message of the specified type is attached to the specified layer; otherwise, <c>false</c>.</returns>
		public bool IsMessage<T>(TID layerID) where T : TMsg
		{
			if (layerID == null)
			{
				throw new ArgumentNullException("layerID");
			}

			if (!this.blackboard.ContainsKey(layerID))
			{
				this.blackboard.Add(layerID, new List<TMsg>());
			}

			return this.blackboard[layerID].Exists(message => message is T);
		}

		/// <summary>
		/// Tick all the current message to update their timeout values
		/// </summary>
		public void Tick()
		{
			// Outdated messages are collected first and removed after the loop, because removing
			// from the dictionary while enumerating it would throw.
			this.outdatedMessages.Clear();

			foreach (TMsg msg in this.messages.Values)
			{
				// The value int.MinValue marks a message that never expires, and it is never
				// decremented.
				if (msg.TimeOut == int.MinValue) // Inifinite message
				{
					continue;
				}

				// Timeout message
				if (msg.TimeOut <= 0)
				{
					this.outdatedMessages.Add(msg);
				}

				--msg.TimeOut;
			}

			foreach (TMsg msg in this.outdatedMessages)
			{
				// Like RemoveMessage(ulong), expired messages are released before removal.
				msg.Release();
				this.RemoveMessage(msg);
			}
		}

		public bool TryGetMessage(ulong messageID, out TMsg message)
		{
			message = null;

			if (messageID == 0UL)
			{
				return false;
			}

			if (!this.messages.ContainsKey(messageID))
			{
				return false;
			}
			
			message = this.messages[messageID];

			return true;
		}

		/// <summary>
		/// Try to get the message that match the type stored in the generic type argument.
		/// </summary>
		/// <typeparam name="T">The expected message type.</typeparam>
		/// <param name="messageID">Message identifier to retrieve.</param>
		/// <param name="message">The message of type <typeparamref name="T"/> that match the <paramref name="messageID"/>; or <c>null</c> of there is no message the specified id.</param>
		/// <returns><c>true</c> if a message of expected type has been found; otherwise <c>false</c>.</returns>
		public bool TryGetMessage<T>(ulong messageID, out T message) where T : TMsg
		{
			message = null;

			if (messageID == 0UL)
			{
				return false;
			}

			if (!this.messages.ContainsKey(messageID))
			{
				return false;
			}

			// A message of a different type gives false, with message set to null.
			message = this.messages[messageID] as T;
			return message != null;
		}

		/// <summary>
		/// Remove the specified message from the black board.
		/// </summary>
		/// <param name="messageID">ID of the message to remove</param>
		/// <returns>true of the message have bee succesfully removed; otherwise false</returns>
		/// <remarks>
		/// This method is protected because you should use the <see cref="CancelMessage(TMsg)"/>.
		/// </remarks>
		protected bool RemoveMessage(ulong messageID)
		{
			TMsg message = this.GetMessage(messageID);
			if (message == null)
			{
				return false;
			}

			// The message is released before it is unregistered, and RemoveMessage(TMsg) does not
			// release it again.
			message.Release();
			return this.RemoveMessage(message);
		}

		/// <summary>
		/// Remove the specified message from the black board.
		/// </summary>
		/// <param name="message">The message to remove</param>
		/// <returns>true of the message have bee succesfully removed; otherwise false</returns>
		/// <remarks>
		/// This method is protected because you should use the <see cref="CancelMessage(TMsg)"/>.
		/// </remarks>
		protected bool RemoveMessage(TMsg message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			if (message.ID == InvalidMessageID)
			{
				throw new ArgumentException("The message has an invalid id.", "message");
			}

			if (!this.messages.ContainsKey(message.ID))
			{
				return false;
			}

			// Remove message from the global layer.
			this.messages.Remove(message.ID);
			// The id is reset to the invalid value so that a later Cancel or Remove of this same
			// object returns false.
			message.ID = InvalidMessageID;

			// Remove message from the affected layer.
			return this.blackboard[message.LayerID].Remove(message);
		}

		private void RegisterMessage(TMsg message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			// Every message needs a layer, because it is filed in the per-layer table as well as
			// the global one.
			if (message.LayerID == null)
			{
				throw new ArgumentException("The message must have a valid ID.", "message");
			}

			// Register in the specified list.
			if (!this.blackboard.ContainsKey(message.LayerID))
			{
				this.blackboard.Add(message.LayerID, new List<TMsg>());
			}
			// The message is added to its layer before the global table, so a duplicate id that
			// throws here still leaves it in the layer list.
			this.blackboard[message.LayerID].Add(message);

			// Register generic message.
			this.messages.Add(message.ID, message);
		}

		#endregion
	}

	/// <summary>
	/// Represent a message that can be stored on a <see cref="Blackboard{TID,TMsg}"/> by it's <see cref="LayerID"/>
	/// </summary>
	/// <typeparam name="T">Type of the <see cref="LayerID"/> propertty.</typeparam>
	public class BlackboardMessage<T> : IXmlSerializable
	{
		#region Constructors

		/// <constructor-summary>
		/// Initializes a new instance of the <see cref="BlackboardMessage{T}"/> class.
		/// </constructor-summary>
		/// <param name="id">Layer identifier of the message.</param>
		/// <param name="timeOut">Timeout of the message.</param>
		public BlackboardMessage(T id, int timeOut)
		{
			this.LayerID = id;
			this.ID = 0UL;
			// ID stays at 0, the invalid value, until the blackboard assigns one.
			this.TimeOut = timeOut;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets the layer Identifier of the message.
		/// </summary>
		public T LayerID { get; private set; }

		/// <summary>
		/// Gets the message Identifier
		/// </summary>
		public ulong ID { get; internal set; }

		/// <summary>
		/// Gets or sets the timeout of the message.
		/// </summary>
		public int TimeOut { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Deserializes the data from a stream to initialize properties and fields of instances
		/// </summary>
		/// <param name="reader">The <see cref="reader"/> used to read the XML from the stream.</param>
		public virtual void ReadXml(XmlReader reader)
		{
			// The attributes are read before ReadStartElement, since they belong to the start tag
			// that call moves past.
			this.ID = reader.GetAttribute<ulong>("ID");
			this.LayerID = reader.GetAttribute<T>("LayerID");
			this.TimeOut = reader.GetAttribute<int>("TimeOut");
			reader.ReadStartElement();
		}

		/// <summary>
		/// Serializes the data from fields and properties of an object to a stream.
		/// </summary>
		/// <param name="writer">The <see cref="writer"/> used to write XML on the stream.</param>
		public virtual void WriteXml(XmlWriter writer)
		{
			// The type name is written first so that Blackboard.ReadXml can create the right
			// subclass before reading the rest.
			writer.WriteAttributeString("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
			writer.WriteAttributeString("ID", this.ID);
			writer.WriteAttributeString("LayerID", this.LayerID);
			writer.WriteAttributeString("TimeOut", this.TimeOut);
		}

		/// <summary>
		/// Called when the message is removed or saveed.
		/// If your message holds a dynamic resource, you can release it.
		/// </summary>
		/// <returns><c>true</c> If this message has dynamic resources; otherwise it's <c>false</c>.</returns>
		public virtual bool Release()
		{
			return true;
		}

		/// <summary>
		/// Called when the message is cancelled manually.
		/// </summary>
		public virtual void Canceled()
		{
		}
	}

	#endregion Methods
}
