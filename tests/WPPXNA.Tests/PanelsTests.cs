using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;
using WPPXNA.Engine;
using Xunit;

namespace WPPXNA.Tests
{
    /// <summary>
    /// The map panels' orders, given through the location panel's own commands on a panel that
    /// was never drawn: the app is an unconstructed WPP (no window, sound off) in orders mode.
    /// </summary>
    public class PanelsTests
    {
        static WPP App(sides playAs, GameNode game)
        {
            WPP app = (WPP)RuntimeHelpers.GetUninitializedObject(typeof(WPP));
            app.PlayAs = playAs;
            typeof(WPP).GetField("_activeGame", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, game);
            return app;
        }

        static Location Base(string name, sides side, uint id, uint planes)
        {
            return new Location { name = name, side = side, ID = id, Airplanes = planes };
        }

        static Ship InPort(Location loc, Ship.type t)
        {
            Ship s = new Ship();
            s.Type = t;
            s.side = loc.side;
            ((ICollection<Ship>)loc.ShipsInPort).Add(s);
            return s;
        }

        [Fact]
        public void CreateTFAndDisbandMoveShipsBetweenPortAndTaskForce()
        {
            GameNode game = new GameNode();
            OOB oob = new OOB { side = sides.Allies };
            game.AddChild(oob);
            Location loc = Base("Noumea", sides.Allies, 1, 0);
            Ship ca = InPort(loc, Ship.type.CA);
            Ship cv = InPort(loc, Ship.type.CV);
            LocationPanel panel = new LocationPanel(App(sides.Allies, game)) { location = loc };

            panel.OnCommand(Point.Zero, WPP.CommandID.CreateTF, null, null);
            TaskForce tf = Assert.Single(oob.taskForces);
            Assert.Contains(tf, loc.shipGroupsForces);
            ((ICollection<Ship>)tf).Add(ca);
            ((ICollection<Ship>)tf).Add(cv);
            Assert.Equal(0u, loc.ShipsInPort.NumShips);

            // A CV may not base at a minor port, so the task force stays together.
            panel.OnCommand(Point.Zero, WPP.CommandID.Disband, tf, null);
            Assert.Contains(tf, oob.taskForces);
            Assert.Equal(2u, tf.NumShips);

            ((ICollection<Ship>)tf).Remove(cv);
            panel.OnCommand(Point.Zero, WPP.CommandID.Disband, tf, null);
            Assert.Empty(oob.taskForces);
            Assert.DoesNotContain(tf, loc.shipGroupsForces);
            Assert.Same(loc.ShipsInPort, ca.currentGroup);
        }

        [Fact]
        public void EnemyBaseTakesNoOrders()
        {
            GameNode game = new GameNode();
            OOB oob = new OOB { side = sides.Japan };
            game.AddChild(oob);
            Location loc = Base("Truk", sides.Japan, 1, 0);
            LocationPanel panel = new LocationPanel(App(sides.Allies, game)) { location = loc };
            panel.OnCommand(Point.Zero, WPP.CommandID.CreateTF, null, null);
            Assert.Empty(oob.taskForces);
        }

        [Fact]
        public void ConcentrateLBAPullsPlanesFromConnectedFriendlyBases()
        {
            Location target = Base("Espiritu Santo", sides.Allies, 5, 10);
            Location friend = Base("Noumea", sides.Allies, 6, 30);
            Location enemy = Base("Rabaul", sides.Japan, 7, 20);
            Location far = Base("Brisbane", sides.Allies, 8, 50);
            target.AddSeaRoute(friend, 400);
            target.AddSeaRoute(enemy, 500);
            LocationPanel panel = new LocationPanel(App(sides.Allies, new GameNode())) { location = target };

            panel.OnCommand(Point.Zero, WPP.CommandID.ConcentrateLBA, null, null);

            Assert.Equal(40u, target.Airplanes);
            Assert.Equal(0u, friend.Airplanes);
            Assert.Equal(20u, enemy.Airplanes);
            Assert.Equal(50u, far.Airplanes);
        }

        [Fact]
        public void LBAConcentrateMessageIsGainingBaseThenPairsThenZero()
        {
            WPP app = App(sides.Allies, null);
            app.StartSendLBAConcentrate(Base("A", sides.Allies, 5, 0));
            app.AddToSendLBAConcentrate(Base("B", sides.Allies, 6, 0), 30);
            app.AddToSendLBAConcentrate(Base("C", sides.Allies, 7, 0), 0);
            MemoryStream stream = (MemoryStream)typeof(WPP).GetField("LBAConcentrateStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
            app.SendLBAConcentrate();

            BinaryReader reader = new BinaryReader(new MemoryStream(stream.ToArray()));
            Assert.Equal(5, reader.ReadUInt16());
            Assert.Equal(6, reader.ReadUInt16());
            Assert.Equal(30, reader.ReadUInt16());
            Assert.Equal(0, reader.ReadUInt16());
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        }
    }
}
