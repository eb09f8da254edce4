// Stand-in: the SQLite platform's models: a database's objects by (type, name), and their pairs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Records;
using Quest.Schema.Common.Interfaces.Base;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Multi;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.SQLite
{
    public sealed class SQLiteObject
    {
        static readonly string[] m_createOrder = { "table", "view", "index", "trigger" };

        readonly string m_type;

        readonly string m_name;

        readonly string m_sql;

        public SQLiteObject(string type, string name, string sql)
        {
            m_type = type;
            m_name = name;
            m_sql = sql;
        }

        public string Type
        {
            get { return m_type; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Sql
        {
            get { return m_sql; }
        }

        public SearchLevels<string> Key
        {
            get { return KeyOf(m_type, m_name); }
        }

        public string Definition
        {
            get { return m_sql.Substring(m_sql.IndexOf(m_name, StringComparison.OrdinalIgnoreCase) + m_name.Length); }
        }

        public bool DependsOn(string table)
        {
            return m_type != "table" && Regex.IsMatch(m_sql, @"\b" + Regex.Escape(table) + @"\b", RegexOptions.IgnoreCase);
        }

        public static SearchLevels<string> KeyOf(string type, string name)
        {
            return new SearchLevels<string>(new[] { type, name });
        }

        public static IEnumerable<SQLiteObject> InCreateOrder(IEnumerable<SQLiteObject> objects)
        {
            return objects.OrderBy(o => Array.IndexOf(m_createOrder, o.Type));
        }
    }

    public sealed class SQLiteModel : ISingleModel
    {
        public static readonly SQLiteModel Empty = new SQLiteModel(new SQLiteObject[0], null, new List<Message>());

        static readonly ConcurrentDictionary<long, Divisor> m_divisors = new ConcurrentDictionary<long, Divisor>();

        readonly Dictionary<SearchLevels<string>, SQLiteObject> m_objects = new Dictionary<SearchLevels<string>, SQLiteObject>();

        readonly Divisor m_divisor;

        readonly List<Message> m_loadMessages;

        SQLiteModel(IEnumerable<SQLiteObject> objects, Divisor divisor, List<Message> loadMessages)
        {
            foreach (var obj in objects)
            {
                m_objects.Add(obj.Key, obj);
            }
            m_divisor = divisor;
            m_loadMessages = loadMessages;
        }

        public IDictionary<SearchLevels<string>, SQLiteObject> Objects
        {
            get { return m_objects; }
        }

        public Divisor Divisor
        {
            get { return m_divisor; }
        }

        public IEnumerable<Message> LoadMessages
        {
            get { return m_loadMessages; }
        }

        public static SQLiteModel Load(SourceInfo source)
        {
            if (source.Type == SourceInfoTypes.Connection)
            {
                return Read((SQLiteScriptRunner)source.Conn, new List<Message>());
            }
            using (var runner = new SQLiteScriptRunner(":memory:"))
            {
                var messages = new List<Message>();
                try
                {
                    runner.Execute(File.ReadAllText(source.FileName));
                }
                catch (Exception ex)
                {
                    messages.Add(new Message(MessageTypes.Error, ex.Message));
                }
                return Read(runner, messages);
            }
        }

        public SQLiteModel Normalize()
        {
            var objects = m_objects.Values.Select(o => new SQLiteObject(o.Type, o.Name, Regex.Replace(o.Sql, @"\s+", " ")));
            return new SQLiteModel(objects, m_divisor, m_loadMessages);
        }

        static SQLiteModel Read(SQLiteScriptRunner runner, List<Message> messages)
        {
            var divisor = m_divisors.GetOrAdd(runner.UserVersion, version => new Divisor("user_version " + version));
            return new SQLiteModel(runner.ReadSchema(), divisor, messages);
        }
    }

    public sealed class SQLiteObjectPair
    {
        readonly SQLiteObject m_source;

        readonly SQLiteObject m_target;

        public SQLiteObjectPair(SQLiteObject source, SQLiteObject target)
        {
            m_source = source;
            m_target = target;
        }

        public SQLiteObject Source
        {
            get { return m_source; }
        }

        public SQLiteObject Target
        {
            get { return m_target; }
        }

        public SearchLevels<string> Key
        {
            get { return (ReferenceEquals(m_source, null) ? m_target : m_source).Key; }
        }

        public string Difference
        {
            get
            {
                if (ReferenceEquals(m_target, null)) return "only in source";
                if (ReferenceEquals(m_source, null)) return "only in target";
                return m_source.Definition == m_target.Definition ? null : "different";
            }
        }
    }

    public sealed class SQLitePairModel : ISinglePairModel
    {
        readonly SQLiteModel m_source;

        readonly SQLiteModel m_target;

        readonly List<SQLiteObjectPair> m_pairs = new List<SQLiteObjectPair>();

        readonly List<Message> m_messages = new List<Message>();

        public SQLitePairModel(SQLiteModel source, SQLiteModel target, MappingTable<string> mapping)
        {
            m_source = source;
            m_target = target;
            var paired = new HashSet<SearchLevels<string>>();
            foreach (var obj in source.Objects.Values)
            {
                string name;
                if (ReferenceEquals(mapping, null) || !mapping.TryGetValue(obj.Name, out name))
                {
                    name = obj.Name;
                }
                SQLiteObject match;
                if (target.Objects.TryGetValue(SQLiteObject.KeyOf(obj.Type, name), out match))
                {
                    paired.Add(match.Key);
                }
                m_pairs.Add(new SQLiteObjectPair(obj, match));
            }
            foreach (var obj in target.Objects.Values.Where(o => !paired.Contains(o.Key)))
            {
                m_pairs.Add(new SQLiteObjectPair(null, obj));
            }
        }

        public ISingleModel Source
        {
            get { return m_source; }
        }

        public ISingleModel Target
        {
            get { return m_target; }
        }

        public IList<Message> Messages
        {
            get { return m_messages; }
        }

        public IEnumerable<SQLiteObjectPair> Pairs
        {
            get { return m_pairs; }
        }

        public IEnumerable<SQLiteObjectPair> Differences
        {
            get { return m_pairs.Where(p => !ReferenceEquals(p.Difference, null)); }
        }

        public MessageContainer<SearchLevels<string>> GetObjectMessages()
        {
            var messages = new MessageContainer<SearchLevels<string>>();
            foreach (var difference in Differences)
            {
                var message = new Message(MessageTypes.Information, string.Format("{0} {1}: {2}", difference.Key[0], difference.Key[1], difference.Difference));
                message.Arguments.Add(CommonMsgArguments.Obj, difference.Key);
                messages.Add(difference.Key, new MessageList { message });
            }
            return messages;
        }
    }

    public sealed class SQLiteMultiPairModel : IMultiPairModel
    {
        readonly List<ISinglePairModel> m_pairs = new List<ISinglePairModel>();

        public IList<ISinglePairModel> Pairs
        {
            get { return m_pairs; }
        }
    }

    public sealed class SQLiteDependObjectManager : IDependObjectManager
    {
        readonly SQLiteModel[] m_models;

        public SQLiteDependObjectManager(params SQLiteModel[] models)
        {
            m_models = models;
        }

        public SelectedObjectCollection GetDependObjects(SelectedObjectCollection selected)
        {
            var result = new SelectedObjectCollection(selected);
            foreach (var obj in m_models.SelectMany(m => m.Objects.Values))
            {
                if (!result.Contains(obj.Key) && selected.Any(s => s[0] == "table" && obj.DependsOn(s[1])))
                {
                    result.Add(obj.Key);
                }
            }
            return result;
        }
    }

    public sealed class SQLiteAction : ActionRecord
    {
        readonly string m_sql;

        public SQLiteAction(int id, ActionTypes type, SQLiteObject obj)
            : base(id, type, obj.Key)
        {
            m_sql = type == ActionTypes.Create ? obj.Sql : string.Format("DROP {0} IF EXISTS \"{1}\"", obj.Type.ToUpperInvariant(), obj.Name);
        }

        public string Sql
        {
            get { return m_sql; }
        }
    }

    public sealed class SQLiteActionContainer : List<ActionRecord>, IActionContainer
    {
        public SQLiteAction Add(ActionTypes type, SQLiteObject obj)
        {
            var action = new SQLiteAction(Count + 1, type, obj);
            Add(action);
            return action;
        }
    }
}
