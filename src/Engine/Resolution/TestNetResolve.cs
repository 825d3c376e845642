/*
 * A test battle step that changes state in one call: ChangeState sets the game node's
 * combat-this-turn flag, marks the state as changed and marks the step complete.
 */
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class TestNetResolve : ResolveWithStateChange
    {
        public TestNetResolve()
            : base("TestNetResolve")
        {
        }


        public TestNetResolve(GameNode gameNode, Location loc, uint dayOfAction)
            : base("TestNetResolve", gameNode, loc, dayOfAction)
        {
        }

        public override void ChangeState()
        {
            _gameNode._CombatThisTurn = true;
            this.bStateChanged = true;
            this.IsComplete = true;
        }
    }
}
