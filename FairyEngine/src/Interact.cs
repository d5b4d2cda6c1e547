/*
 * A scene object that runs a list of actions on other named objects when a robot's bounding box
 * meets its trigger box. The constructor builds a helper child scene that holds the trigger box.
 * Update is called with the robot's box and the action-button state, and decides whether to fire
 * Use, which runs each Target against the scene it is given. Behaviour depends on the Enabled flag
 * and on the private wasEntered flag. WriteXml and ReadXml store the flags, the base object data
 * without the helper scene, the target list and the trigger box.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
    public class Interact : Object3D
    {
        #region Variables

        /// <summary>
        /// Child scene made in the constructor to hold the trigger; WriteXml detaches it while the
        /// base data is written and attaches it again afterwards.
        /// </summary>
        private Scene scene;
        private TriggerBox trigger;
        private Interact.Target[] targets;
        private bool fireOnEnter;
        /// <summary>
        /// Becomes true the first time Update sees the robot inside the trigger and is never reset
        /// here, so fire-on-enter works once per instance.
        /// </summary>
        private bool wasEntered;
        private bool disableOnExit;
        private string description;

        #endregion

        #region Properties

        /// <summary>
        /// Delegates to the trigger box, which the constructor always creates, so the trigger is
        /// never null here.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 MinCoords
        {
            get { return this.trigger.MinCoords; }
            set { this.trigger.MinCoords = value; }
        }

        public Microsoft.Xna.Framework.Vector3 MaxCoords
        {
            get { return this.trigger.MaxCoords; }
            set { this.trigger.MaxCoords = value; }
        }

        public Target[] Targets
        {
            get { return this.targets; }
            set { this.targets = value; }
        }

        /// <summary>
        /// Defaults to true, so unless it is changed the first Use disables the interact.
        /// </summary>
        public bool OneTime
        {
            get { return this.oneTime; }
            set { this.oneTime = value; }
        } private bool oneTime = true;

        public bool FireOnEnter
        {
            get { return this.fireOnEnter; }
            set { this.fireOnEnter = value; }
        }

        public bool DisableOnExit
        {
            get { return this.disableOnExit; }
            set { this.disableOnExit = value; }
        }

        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        #endregion

        #region Creation

        public Interact()
            : this("interact")
        {
        }

        public Interact(string name)
            : base(name)
        {
            this.scene = new Scene("auto-generated interact");
            this.AddChild(this.scene);

            this.trigger = new TriggerBox();
            this.trigger.CreateMesh();
            this.scene.AddChild(this.trigger);
        }

        public override void CreateMesh()
        {
            this.trigger.CreateMesh();
        }

        #endregion

        #region IO

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("interact");

            writer.WriteAttributeString("onetime", this.OneTime.ToString());
            writer.WriteAttributeString("description", this.Description);
            writer.WriteAttributeString("disableonexit", this.DisableOnExit.ToString());
            writer.WriteAttributeString("fireonenter", this.FireOnEnter.ToString());

            this.RemoveChild(this.scene);
            base.WriteXml(writer);
            this.AddChild(this.scene);

            writer.WriteStartElement("targets");
            // A null target list is written as count 0, and ReadTargets turns that into an empty
            // array rather than null.
            writer.WriteAttributeString("count",
                (this.targets == null) ? "0" : this.targets.Length.ToString());
            if (this.targets != null)
            {
                foreach (Target target in this.targets)
                {
                    writer.WriteStartElement("target");
                    writer.WriteAttributeString("name", target.Name);
                    writer.WriteAttributeString("action", target.Action.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            this.trigger.WriteXml(writer);
            
            writer.WriteEndElement();
        }

        public override void ReadXml(XElement xmlNode)
        {
            // The base data is read first, then the flags; a missing flag attribute keeps its
            // current value, except that a missing description becomes null.
            base.ReadXml(xmlNode);

            XAttribute oneTimeAttribute = xmlNode.Attribute("onetime");
            this.OneTime = (oneTimeAttribute == null) ? this.OneTime : Boolean.Parse(oneTimeAttribute.Value);

            XAttribute descriptionAttribute = xmlNode.Attribute("description");
            this.Description = (descriptionAttribute == null) ? null : descriptionAttribute.Value;

            XAttribute disableOnExitAttribute = xmlNode.Attribute("disableonexit");
            this.DisableOnExit = (disableOnExitAttribute == null) ? this.DisableOnExit : Boolean.Parse(disableOnExitAttribute.Value);

            XAttribute fireOnEnterAttribute = xmlNode.Attribute("fireonenter");
            this.FireOnEnter = (fireOnEnterAttribute == null) ? this.FireOnEnter : Boolean.Parse(fireOnEnterAttribute.Value);

            // Children are matched by name, so their order does not matter; elements other than
            // triggerbox and targets are ignored here.
            foreach (XElement node in xmlNode.Elements())
            {
                switch (node.Name.ToString())
                {
                    case "triggerbox":
                        this.trigger.ReadXml(node);
                        break;
                    case "targets":
                        this.ReadTargets(node);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads exactly "count" targets in child order, so the count must not exceed the number of
        /// child elements; if it does, targetNodes.Current is null and the attribute read throws.
        /// </summary>
        private void ReadTargets(XElement node)
        {
            XAttribute countAttribute = node.Attribute("count");
            // A missing count gives an empty target array.
            int count = (countAttribute == null) ? 0 : Int32.Parse(countAttribute.Value);
            this.targets = new Target[count];
            var targetNodes = node.Elements().GetEnumerator();
            for (int i = 0; i < count; i++)
            {
                targetNodes.MoveNext();
                XElement targetNode = targetNodes.Current;
                XAttribute nameAttribute = targetNode.Attribute("name");
                // A target with no name attribute defaults to this interact's own name.
                string name = (nameAttribute == null) ? this.Name : nameAttribute.Value;
                XAttribute actionAttribute = targetNode.Attribute("action");
                // An unknown action text becomes Undefined, and Execute skips Undefined targets.
                Target.ActionType action = (actionAttribute == null) ? Target.ActionType.Undefined : Target.ReadAction(actionAttribute.Value);
                this.targets[i] = new Target(name, action);
            }
        }

        #endregion

        #region Methods

        public bool Contains(BoxData box)
        {
            // A disabled or non-collidable interact never reports containment, and Update relies
            // on this to stop firing once OneTime has disabled it.
            if (!this.Enabled || !this.Collidable) { return false; }
            return this.trigger.Contains(box);
        }

        /// <summary>
        /// Use does not check Enabled itself. With OneTime, the object is disabled first and then
        /// every target still runs, in array order.
        /// </summary>
        public void Use(Scene scene)
        {
            if (this.OneTime)
            {
                this.Enabled = false;
            }
            if (this.targets != null)
            {
                foreach (Target target in this.targets)
                {
                    target.Execute(scene);
                }
            }
        }

        /// <summary>
        /// Example with fireOnEnter set: on the first frame inside the trigger, Use fires and the
        /// method returns. On later frames inside, pressing the action button fires again only if
        /// the interact is still enabled. After leaving with disableOnExit set, it is disabled.
        /// </summary>
        public void Update(Scene scene, BoxData robotWorldAABB, bool actionPressed)
        {
            bool contains = this.Contains(robotWorldAABB);

            if (!this.wasEntered)
            {
                if (contains)
                {
                    this.wasEntered = true;
                    if (this.fireOnEnter)
                    {
                        this.Use(scene);
                        // Returning here stops an action press in the same frame from firing Use a
                        // second time, and it skips the exit check.
                        return;
                    }
                }
            }

            if (actionPressed)
            {
                if (contains)
                {
                    this.Use(scene);
                }
            }

            // Requiring wasEntered means disableOnExit only takes effect after the robot has been
            // inside at least once.
            if (this.Enabled && this.wasEntered && !contains && this.disableOnExit)
            {
                this.Enabled = false;
            }
        }

        #endregion

        /// <summary>
        /// A single action paired with the name of the object it acts on, which is looked up when
        /// Execute runs.
        /// </summary>
        public class Target
        {
            private string name;
            private ActionType action;

            #region Properties

            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }

            public ActionType Action
            {
                get { return this.action; }
                set { this.action = value; }
            }

            #endregion

            #region Creation

            public Target() { }

            public Target(string name, ActionType action)
            {
                this.name = name;
                this.action = action;
            }

            /// <summary>
            /// Matches the exact, case-sensitive enum names that WriteXml produces through
            /// ToString. Any other text, including "Undefined", falls through to Undefined.
            /// </summary>
            public static ActionType ReadAction(string text)
            {
                switch (text)
                {
                    case "Computer":
                        return ActionType.Computer;
                    case "Enable":
                        return ActionType.Enable;
                    case "Disable":
                        return ActionType.Disable;
                    case "Hack":
                        return ActionType.Hack;
                    case "Take":
                        return ActionType.Take;
                    case "Unlock":
                        return ActionType.Unlock;
                }
                return ActionType.Undefined;
            }

            #endregion

            #region Actions

            public void Execute(Scene scene)
            {
                // A target with an empty name or an Undefined action does nothing, which also
                // covers one made by the parameterless constructor.
                if (string.IsNullOrEmpty(this.name) || this.action == ActionType.Undefined) { return; }

                Object3D target = scene.FindChild(this.name, true);
                // If no object with that name is found, the action is silently skipped.
                if (target != null)
                {
                    switch (this.action)
                    {
                        case ActionType.Computer:
                            this.ActionComputer(target, scene);
                            break;
                        case ActionType.Disable:
                            // Enable and Disable reach the whole subtree below the found object,
                            // while Take affects only the object itself.
                            this.ActionEnable(target, false, true);
                            break;
                        case ActionType.Enable:
                            this.ActionEnable(target, true, true);
                            break;
                        case ActionType.Hack:
                            this.ActionHack(target, scene);
                            break;
                        case ActionType.Take:
                            this.ActionTake(target);
                            break;
                        case ActionType.Unlock:
                            this.ActionUnlock(target);
                            break;
                    }
                }
            }

            private void ActionEnable(Object3D target, bool enable, bool recurse)
            {
                target.Enabled = enable;
                // Objects with a null Children collection end the recursion.
                if (recurse && target.Children != null)
                {
                    foreach (Object3D child in target.Children)
                    {
                        this.ActionEnable(child, enable, recurse);
                    }
                }
            }

            private void ActionTake(Object3D target)
            {
                target.Enabled = false;
            }

            private void ActionUnlock(Object3D target)
            {
                // Only Door objects can be unlocked; any other target type is ignored.
                Door door = target as Door;
                if (door != null)
                {
                    door.Locked = false;
                }
            }

            private void ActionHack(Object3D target, Scene scene)
            {
                // Switches to another game screen, passing the target and the scene as the
                // screen's parameter array.
                GameScreenManager.Instance.Select("ElectricBoard", new object[] { target, scene });
            }

            private void ActionComputer(Object3D target, Scene scene)
            {
                GameScreenManager.Instance.Select("ComputerUse", new object[] { target, scene });
            }

            #endregion

            /// <summary>
            /// Undefined is listed first, so it is the default value of the enum and of an unset
            /// Action.
            /// </summary>
            public enum ActionType
            {
                Undefined,
                Computer,
                Disable,
                Enable,
                Hack,
                Take,
                Unlock,
            }
        }
    }
}
