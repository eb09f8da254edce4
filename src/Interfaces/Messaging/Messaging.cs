/*
 * Messages are a type and a text plus named arguments. MessageContainer groups message lists under
 * keys of T, MessageRecordFactory flattens a container into key and message records, and
 * MessageContainerViewer returns those records. Arguments are wrapped as constant IValue instances
 * so they can be read back with their type.
 */
using System.Collections;
using System.Collections.Generic;
using Quest.Shared.Decorators.Values;

namespace Quest.Schema.Common.Interfaces.Messaging
{
    public enum MessageTypes
    {
        /// <summary>
        /// None sits first, so it is the default value of a MessageTypes field.
        /// </summary>
        None,
        Information,
        Warning,
        Error
    }

    public static class CommonMsgArguments
    {
        /// <summary>
        /// Argument name under which a message can carry the object it refers to.
        /// </summary>
        public const string Obj = "Obj";
    }

    public sealed class MessageInfo
    {
        readonly MessageTypes m_type;

        readonly string m_text;

        public MessageInfo(MessageTypes type, string text)
        {
            m_type = type;
            m_text = text;
        }

        public MessageTypes Type
        {
            get { return m_type; }
        }

        public string Text
        {
            get { return m_text; }
        }
    }

    public sealed class MessageArguments
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        /// <summary>
        /// Indexer assignment means adding a name twice keeps only the later value. The value is
        /// stored wrapped in a ConstantValue of the generic type given here.
        /// </summary>
        public void Add<T>(string name, T value)
        {
            m_values[name] = new ConstantValue<T>(value);
        }

        /// <summary>
        /// Both a missing name and a type mismatch return false with value null. Because IValue is
        /// invariant, Add&lt;int&gt;("n", 5) followed by TryGetArgument&lt;long&gt;("n") fails,
        /// since a ConstantValue&lt;int&gt; is not an IValue&lt;long&gt;.
        /// </summary>
        public bool TryGetArgument<T>(string name, out IValue<T> value)
        {
            object stored;
            m_values.TryGetValue(name, out stored);
            value = stored as IValue<T>;
            return !ReferenceEquals(value, null);
        }
    }

    public sealed class Message
    {
        readonly MessageInfo m_info;

        /// <summary>
        /// Every message starts with its own empty argument set, filled after construction through
        /// Arguments.
        /// </summary>
        readonly MessageArguments m_arguments = new MessageArguments();

        public Message(MessageTypes type, string text)
        {
            m_info = new MessageInfo(type, text);
        }

        public MessageInfo Info
        {
            get { return m_info; }
        }

        public MessageArguments Arguments
        {
            get { return m_arguments; }
        }
    }

    public sealed class MessageList : List<Message>
    {
    }

    public interface IMessageContainer<T> : IEnumerable<MessageList>
    {
        IEnumerable<KeyValuePair<T, MessageList>> KeyValuePairs { get; }
    }

    public sealed class MessageContainer<T> : IMessageContainer<T>
    {
        readonly Dictionary<T, MessageList> m_lists = new Dictionary<T, MessageList>();

        public IEnumerable<KeyValuePair<T, MessageList>> KeyValuePairs
        {
            get { return m_lists; }
        }

        /// <summary>
        /// Dictionary.Add is used, so adding a key that is already present throws ArgumentException
        /// rather than merging the two lists.
        /// </summary>
        public void Add(T key, MessageList list)
        {
            m_lists.Add(key, list);
        }

        /// <summary>
        /// Enumerates only the lists, without their keys, in the dictionary's own order.
        /// </summary>
        public IEnumerator<MessageList> GetEnumerator()
        {
            return m_lists.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class MessageRecord<T>
    {
        readonly T m_key;

        readonly Message m_message;

        public MessageRecord(T key, Message message)
        {
            m_key = key;
            m_message = message;
        }

        public T Key
        {
            get { return m_key; }
        }

        public Message Message
        {
            get { return m_message; }
        }
    }

    public sealed class MessageRecordCollection<T> : List<MessageRecord<T>>
    {
    }

    public sealed class MessageRecordFactory<T>
    {
        /// <summary>
        /// Walks each key's list in turn. A container holding A with [m1, m2] and B with [m3] gives
        /// (A, m1), (A, m2), (B, m3). An empty container gives an empty collection.
        /// </summary>
        public MessageRecordCollection<T> GetMessages(IMessageContainer<T> container)
        {
            var result = new MessageRecordCollection<T>();
            foreach (var pair in container.KeyValuePairs)
            {
                foreach (var message in pair.Value)
                {
                    result.Add(new MessageRecord<T>(pair.Key, message));
                }
            }
            return result;
        }
    }

    public sealed class MessageContainerViewer<T>
    {
        readonly IMessageContainer<T> m_container;

        public MessageContainerViewer(IMessageContainer<T> container)
        {
            m_container = container;
        }

        public MessageRecordCollection<T> GetMessages()
        {
            // A null container gives null rather than an empty collection, so callers have to
            // check the result.
            return ReferenceEquals(m_container, null) ? null : new MessageRecordFactory<T>().GetMessages(m_container);
        }
    }
}
