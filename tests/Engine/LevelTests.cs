/*
 * Writes a level and the scene files it names, loads the level through a Room subclass on the
 * graphics thread, steps it with half-second updates and a small robot box, then checks where the
 * door panel, lift cabin, switch targets and belt load end up and what a ray hits. The last tests
 * build a trigger box, a scene and a belt directly, with no level. Dispose removes the test's
 * Content folder and its level file.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace FairyEngine.Tests
{
    /// <summary>
    /// The level system: a level written here is loaded by Room and driven with the robot's box.
    /// Door, lift and instance scene files are read from the current directory's Content folder,
    /// so they are written to a folder of their own there.
    /// </summary>
    [Collection(GraphicsCollection.Name)]
    public class LevelTests : IDisposable
    {
        /// <summary>
        /// Each {0} becomes the test's own folder, so the paths resolve as
        /// Content/&lt;folder&gt;/door.xml. Objects stand apart along X, so the robot can be placed
        /// at one of them at a time.
        /// </summary>
        private const string Level = @"<scene name='level'><children>
  <door name='door'><scenefile>{0}/door.xml</scenefile></door>
  <lift name='lift'><position>-10 0 0</position><scenefile>{0}/cabin.xml</scenefile>
    <floors count='2'><floor name='f0' height='0' /><floor name='f1' height='3' /></floors></lift>
  <interact name='switch'><position>10 0 0</position>
    <targets count='4'><target name='lamp' action='Enable' /><target name='wall' action='Disable' />
      <target name='key' action='Take' /><target name='door2' action='Unlock' /></targets>
    <triggerbox><mincoords>-1 -1 -1</mincoords><maxcoords>1 1 1</maxcoords></triggerbox></interact>
  <box name='lamp' enabled='False'><position>20 0 0</position></box>
  <box name='wall'><position>21 0 0</position></box>
  <box name='key'><position>22 0 0</position></box>
  <door name='door2'><position>30 0 0</position><scenefile>{0}/door.xml</scenefile><locked>True</locked></door>
  <conveyorbelt name='belt'><position>40 0 0</position><speed>2</speed><length>4</length>
    <children><box name='crate'><position>0 0 3.5</position></box></children></conveyorbelt>
  <triggerbox name='zone'><position>50 0 0</position><mincoords>-1 -1 1</mincoords><maxcoords>1 1 2</maxcoords></triggerbox>
  <instance name='inst'><position>50 0 0</position><filename>{0}/wall.xml</filename></instance>
</children></scene>";

        private const string DoorFile = @"<scene name='doorpanel'><children>
  <box name='panel'><mincoords>-1 -1 -0.1</mincoords><maxcoords>1 1 0.1</maxcoords></box></children></scene>";

        private const string CabinFile = @"<scene name='cabin'><children>
  <box name='leftwall' /><box name='rightwall' />
  <triggerbox name='trigger'><mincoords>-1 0 0</mincoords><maxcoords>1 2 1.5</maxcoords></triggerbox></children></scene>";

        private const string WallFile = @"<scene name='walls'><children>
  <box name='far'><mincoords>-1 -1 5</mincoords><maxcoords>1 1 6</maxcoords></box></children></scene>";

        private readonly GraphicsFixture gfx;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// GUID-named folder and level file.
        /// </summary>
        private readonly string folder = "leveltests-" + Guid.NewGuid().ToString("N");
        private readonly string levelFile;

        public LevelTests(GraphicsFixture gfx)
        {
            this.gfx = gfx;
            string content = Path.Combine("Content", folder);
            Directory.CreateDirectory(content);
            File.WriteAllText(Path.Combine(content, "door.xml"), DoorFile);
            File.WriteAllText(Path.Combine(content, "cabin.xml"), CabinFile);
            File.WriteAllText(Path.Combine(content, "wall.xml"), WallFile);
            levelFile = Path.Combine(Path.GetTempPath(), folder + ".xml");
            File.WriteAllText(levelFile, string.Format(Level, folder));
        }

        public void Dispose()
        {
            Directory.Delete(Path.Combine("Content", folder), true);
            File.Delete(levelFile);
        }

        /// <summary>
        /// Only exposes Room's protected level scene, so tests can look children up by name.
        /// </summary>
        private class TestRoom : Room
        {
            public TestRoom(string levelName) : base(levelName) { }

            public Scene Level { get { return level; } }
        }

        private TestRoom LoadRoom()
        {
            TestRoom room = new TestRoom(levelFile);
            gfx.Run(() => room.Load(null));
            return room;
        }

        private static BoxData Robot(float x, float y, float z)
        {
            // A cube 0.4 wide centred on (x, y, z): Robot(10, 0, 0) spans 9.8 to 10.2 on X, inside
            // the switch trigger's -1 to 1 around x 10.
            return new BoxData(new Vector3(x - 0.2f, y - 0.2f, z - 0.2f), new Vector3(x + 0.2f, y + 0.2f, z + 0.2f));
        }

        private static Vector3 Update(Room room, BoxData robot, bool action)
        {
            Vector3 robotDelta;
            room.Update(0.5f, robot, action, 0, out robotDelta);
            return robotDelta;
        }

        [Fact]
        public void RobotInDoorTrigger_OpensDoor()
        {
            TestRoom room = LoadRoom();

            Update(room, Robot(0, 0, 0), false);

            Assert.Equal(-1.9f, room.Level.FindChild("panel", true).WorldMatrix().Translation.X, 3);
        }

        [Fact]
        public void CallFromButtonTrigger_MovesLiftToThatFloor()
        {
            TestRoom room = LoadRoom();

            // A press is the action flag on one step, followed by a step without it. The robot
            // stands at x -10, where the lift is, just above the height of floor f1 (3).
            Update(room, Robot(-10, 3.3f, -0.6f), true);
            Update(room, Robot(-10, 3.3f, -0.6f), false);

            Assert.Equal(0.5f, room.Level.FindChild("cabin", true).Position.Y, 3);
        }

        [Fact]
        public void ActionInInteractTrigger_FiresTargets()
        {
            TestRoom room = LoadRoom();

            // Robot(10, 0, 0) lies wholly inside the switch's trigger box, so one step with action
            // held should fire all four targets.
            Update(room, Robot(10, 0, 0), true);

            Assert.True(room.Level.FindChild("lamp", true).Enabled);
            Assert.False(room.Level.FindChild("wall", true).Enabled);
            Assert.False(room.Level.FindChild("key", true).Enabled);
            Assert.False(((Door)room.Level.FindChild("door2", true)).Locked);
        }

        [Fact]
        public void ConveyorBelt_CarriesLoadAndLoopsIt()
        {
            TestRoom room = LoadRoom();

            // The crate starts at z 3.5 on a belt of speed 2 and length 4: 3.5 + 2 × 0.5 = 4.5
            // runs past the end, so it should wrap to 4.5 - 4 = 0.5.
            Update(room, Robot(0, 0, 0), false);

            Assert.Equal(0.5f, room.Level.FindChild("crate", true).Position.Z, 3);
        }

        [Fact]
        public void RayCast_PassesTriggerAndHitsBox()
        {
            TestRoom room = LoadRoom();

            // The ray from (50, 0, 0) along +Z first crosses the trigger zone at z 1 to 2, which
            // must not stop it, then meets the instance's far box, whose face at z 5 gives
            // distance 5.
            HitResult? hit = room.RecursiveRayCast(new Vector3(50, 0, 0), Vector3.UnitZ, 10);

            Assert.Equal(5f, hit.Value.Distance, 3);
        }

        [Fact]
        public void TriggerBox_ContainsInWorldSpaceUnderMovedParent()
        {
            Scene cabin = new Scene("cabin");
            cabin.Position = new Vector3(0, 3, 0);
            cabin.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.Pi);
            // Before the parent's transform, the trigger spans x 0 to 2, y 0 to 1 and z 0 to 1. A
            // half turn about Y maps (x, y, z) to (-x, y, -z), and the move to y 3 then gives x -2
            // to 0, y 3 to 4 and z -1 to 0 in world space.
            TriggerBox trigger = new TriggerBox("trigger", new BoxData(Vector3.Zero, new Vector3(2, 1, 1)));
            cabin.AddChild(trigger);

            // A robot centred at (-1, 3.5, -0.5) fits that world box; one at (1, 0.5, 0.5), which
            // lies inside the untransformed box, must not count.
            Assert.True(trigger.Contains(Robot(-1, 3.5f, -0.5f)));
            Assert.False(trigger.Contains(Robot(1, 0.5f, 0.5f)));
        }

        [Fact]
        public void TriggerBox_OverlapIsNotInside()
        {
            Assert.False(new TriggerBox().Contains(Robot(1, 0, 0)));
        }

        [Fact]
        public void TriggerBox_RoundTripsThroughSceneXml()
        {
            string file = Path.Combine(Path.GetTempPath(), folder + "-trigger.xml");
            Scene scene = new Scene("scene");
            scene.AddChild(new TriggerBox("zone", new BoxData(new Vector3(1, 2, 3), new Vector3(4, 5, 6))));
            Scene read = new Scene("read");

            gfx.Run(() =>
            {
                scene.WriteXml(file);
                read.ReadXml(file);
            });
            File.Delete(file);

            TriggerBox zone = Assert.IsType<TriggerBox>(read.FindChild("zone", false));
            Assert.Equal(new Vector3(1, 2, 3), zone.MinCoords);
            Assert.Equal(new Vector3(4, 5, 6), zone.MaxCoords);
        }

        [Fact]
        public void ConveyorBelt_RunningBackwards_BringsLoadBackAtFarEnd()
        {
            ConveyorBelt belt = (ConveyorBelt)Object3D.CreateObject("conveyorbelt");
            belt.ReadXml(XElement.Parse("<conveyorbelt><speed>-2</speed><length>4</length>" +
                "<children><scene name='crate'><position>0 0 0.5</position></scene></children></conveyorbelt>"));

            // Speed -2 for 0.5 s moves the crate from z 0.5 to -0.5, before the start of the belt,
            // so it should come back at -0.5 + 4 = 3.5. The default BoxData robot plays no part.
            belt.Update(0.5f, default(BoxData));

            Assert.Equal(3.5f, belt.FindChild("crate", false).Position.Z, 3);
        }
    }
}
