// Test helper: the designer's repository explorer control on a form, its saved connections aimed at
// the stand-in server; answers the modal windows a job opens; and connects a repository node behind
// the licence check, with a session opened as Session.Connect does up to that check.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daltavo.VisualStudio;
using Daltavo.VisualStudio.RepositoryExplorer;
using Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects;
using Tests.StandIn;
using Schema = Daltavo.VisualStudio.SchemaModel.Schema;
using Server = Daltavo.VisualStudio.SchemaModel.Server;

// Windows Forms under Mono is not safe with windows on two test threads at once (the designer's
// tests share one image list and the X11 driver): the test collections run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.RepositoryExplorer
{
    internal sealed class Explorer : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly RepositoryExplorerControl Control;
        private readonly StandInHost host;
        private readonly Answers unexpected = new Answers();

        public Explorer(StandInHost host, params string[] languages)
        {
            this.host = host;
            Settings1.Default.Repositories = Xml(languages.Select(l => Connection(l)).ToArray());
            Control = new RepositoryExplorerControl { Dock = DockStyle.Fill };
            Form.Controls.Add(Control);
            Form.Show();
        }

        public Connection Connection(string language)
        {
            return new Connection { Server = "127.0.0.1", PortNumber = host.Port, Partition = "DEM", Language = language };
        }

        public static string Xml(params Connection[] connections)
        {
            ConnectionList list = new ConnectionList();
            list.AddRange(connections);
            using (StringWriter w = new StringWriter())
            {
                new XmlSerializer(typeof(ConnectionList)).Serialize(w, list);
                return w.ToString();
            }
        }

        public static List<Connection> Saved()
        {
            return (ConnectionList)new XmlSerializer(typeof(ConnectionList)).Deserialize(new StringReader(Settings1.Default.Repositories));
        }

        public RootEntity Root
        {
            get { return (RootEntity)Entity(Tree.Nodes[0]); }
        }

        private TreeView Tree
        {
            get { return (TreeView)typeof(RepositoryExplorerControl).GetField("treeView1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Control); }
        }

        private static Entity Entity(TreeNode node)
        {
            return node.Tag == null ? null : (Entity)node.Tag.GetType().GetProperty("Entity").GetValue(node.Tag);
        }

        /// <summary>The entities under an entity's node, after expanding it as a click on it does.</summary>
        public static List<Entity> Children(Entity entity)
        {
            TreeNode node = (TreeNode)entity.peer.GetType().GetProperty("TreeNode").GetValue(entity.peer);
            entity.Expand();
            return node.Nodes.Cast<TreeNode>().Select(Entity).Where(e => e != null).ToList();
        }

        public static T Child<T>(Entity entity, string text = null) where T : Entity
        {
            return Children(entity).OfType<T>().Single(e => text == null || e.Text == text);
        }

        /// <summary>The A-Z subgroup of a letter.</summary>
        public static Entity Letter(Entity group, string letter)
        {
            return Child<AlphaGroupEntity>(group, letter);
        }

        public static EntityAction Action(Entity entity, string text)
        {
            return entity.GetActions().Single(a => a.Text == text);
        }

        /// <summary>A text of the designer's Localizable.Resources (the entity model holds a namesake).</summary>
        public static string Res(string name)
        {
            return (string)typeof(RootEntity).Assembly.GetType("Daltavo.VisualStudio.Localizable.Resources")
                .GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        /// <summary>Runs an action as the tool strip does.</summary>
        public static void Run(Entity entity, string action)
        {
            entity.ExecuteAction(Action(entity, action), entity);
        }

        /// <summary>
        /// A session to the stand-in opened as Session.Connect does up to the licence check, kept by the
        /// designer's session manager as AcquireSession keeps the session it connects for this server,
        /// language and user (and by its name, which ReleaseSession looks up).
        /// </summary>
        public LorvaVel.Session Register(string language, string user)
        {
            LorvaVel.Session session = host.Open(user, language);
            Type manager = typeof(Server).Assembly.GetType("Daltavo.VisualStudio.SchemaModel.SessionManager");
            string key = (string)manager.GetMethod("GetKey", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "127.0.0.1", host.Port, "DEM", language, user });
            IDictionary connections = (IDictionary)manager.GetField("connectionList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            connections[key] = connections[session.Name] = new Daltavo.VisualStudio.SchemaModel.Connection(session) { ReferenceCount = 1 };
            return session;
        }

        /// <summary>The repository node's schema, connected to the stand-in behind the licence check.</summary>
        public Schema Open(SchemaEntity entity)
        {
            Schema schema = (Schema)entity.AssociatedObject;
            typeof(Server).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(schema.Server, Register(entity.Connection.Language, "QUSER"));
            return schema;
        }

        /// <summary>The first repository node, its schema connected as by <see cref="Open"/>.</summary>
        public SchemaEntity Repository()
        {
            SchemaEntity repository = Child<SchemaEntity>(Root);
            Open(repository);
            return repository;
        }

        public void Dispose()
        {
            Form.Dispose();
            unexpected.Dispose();
        }
    }

    /// <summary>
    /// Answers the modal windows a job opens, in order: each answer gets the window and closes it.
    /// The innermost Answers alive handles a window; one with no answer left is cancelled, so an
    /// unexpected message never blocks a test. Shown keeps what each window said.
    /// </summary>
    internal sealed class Answers : IDisposable
    {
        [ThreadStatic] private static Answers current;
        private readonly Answers outer;
        private readonly Queue<Action<Form>> answers;
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly HashSet<Form> seen = new HashSet<Form>();
        public readonly List<string> Shown = new List<string>();

        public Answers(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            outer = current;
            current = this;
            timer.Tick += delegate
            {
                if (current != this) return;
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !seen.Contains(f)).ToList())
                {
                    seen.Add(f);
                    Shown.Add(Text(f));
                    if (this.answers.Count > 0) this.answers.Dequeue()(f);
                    else f.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
        }

        /// <summary>The texts of a window: title, controls, and a message box's message.</summary>
        public static string Text(Control c)
        {
            FieldInfo message = c.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return c.Text + (message != null ? "|" + message.GetValue(c) : "") + string.Concat(c.Controls.Cast<Control>().Select(x => "|" + Text(x)));
        }

        public static Action<Form> Press(DialogResult result, Action<Form> fill = null)
        {
            return f =>
            {
                if (fill != null) fill(f);
                f.DialogResult = result;
            };
        }

        /// <summary>The content control of a dialog box.</summary>
        public static T Content<T>(Form f) where T : Control
        {
            return f.Controls.OfType<T>().Single();
        }

        public void Dispose()
        {
            timer.Dispose();
            current = outer;
        }
    }
}
