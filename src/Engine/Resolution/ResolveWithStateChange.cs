/*
 * Runs a resolution step that flashes a location's map text, or skips the flash when a battle
 * board already exists, and then calls ChangeState to open the battle board and its action
 * options. Update calls PrepareBaseNameFlash and OnFirstUpdate once. It then calls
 * CycleBaseNameFlash on every later frame until ChangeState sets bStateChanged. The odds message
 * is serialized after the base attributes, so a net client can read it back and show the host's
 * odds through SetOddsMessage.
 */
using System.IO;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;


namespace WPPXNA.Engine.Resolution
{
    public class ResolveWithStateChange : ResolutionStep
    {  
        protected bool bStateChanged; // false upon first voyage to state
        /// <summary>
        /// Counts finished flash steps. Values 0 to 4 toggle the text, and 5 or more ends the
        /// flash, so int.MaxValue skips it entirely.
        /// </summary>
        protected int _flashBaseNameCycle;
        /// <summary>
        /// Total game time in milliseconds after which the next flash step may run.
        /// </summary>
        protected double _dNextMSCycle;
        protected string _oddsMessage = "";

        /// <summary>
        /// Hold the host's and client's action decisions; OnFirstUpdate resets both to none.
        /// </summary>
        public Location.ActionDecision _hostAD, _clientAD;
        public ResolveWithStateChange(string tagType) : base(tagType)
        {
            bFirstUpdate = true;
            _flashBaseNameCycle = 0;
            _dNextMSCycle = 0;
            bStateChanged = false;         
        }
        public ResolveWithStateChange(string tagType, GameNode gameNode, Location loc, uint dayOfAction): base(tagType, gameNode, loc, dayOfAction)
        {
            bFirstUpdate = true;
            _flashBaseNameCycle = 0;
            _dNextMSCycle = 0;
            bStateChanged = false;
        }

        /// <summary>
        /// Must match ReadAttributes: base fields first, then the odds string.
        /// </summary>
        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(_oddsMessage);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _oddsMessage = reader.ReadString();
        }
        public virtual void ChangeState()
        {
            _gameNode._CombatThisTurn = true;
            _location.CalcReactionChoices(_location.CurrentDayOfAction);                        
            _location.AddAllArrivalsUpToDayOfFirstAction();
            // Setting this stops Update from calling CycleBaseNameFlash, so ChangeState runs once
            // per flash.
            bStateChanged = true;
            ShowBattleBoard(true);
            _location._battleBoard.ShowActionOptions();
        }

        public virtual void OnFirstUpdate()
        {
            _clientAD = Location.ActionDecision.none;
            _hostAD = Location.ActionDecision.none;            
            bFirstUpdate = false;
        }

        protected void SetOddsMessage()
        {
            // The host builds the odds text from the battle board and keeps it for serialization.
            // A net client instead shows the string it read from the host.
            if(_location != null && _location._battleBoard != null)            
                if(IsNetClient == false)
                {
                    _location._battleBoard.ClearOddsString();
                    _oddsMessage = _location._battleBoard.OddsMessage();
                }
                else
                {
                    _location._battleBoard.SetOddsString(_oddsMessage);
                }
        }

        protected void PrepareBaseNameFlash(GameTime gameTime)
        {
            if (_location._battleBoard != null)
            {
                // With the counter already past 5, the first step after 250 ms calls ChangeState
                // directly.
                _flashBaseNameCycle = int.MaxValue;
            }
            else
            {
                // Without a battle board the main map is hidden and the counter keeps its current
                // value, zero from the constructors.
                _gameNode.theApp.ShowMainMap(false);               
            }
            _dNextMSCycle = gameTime.TotalGameTime.TotalMilliseconds + 250; 
        }

        protected void CycleBaseNameFlash(GameTime gameTime)
        {
            if (_dNextMSCycle < gameTime.TotalGameTime.TotalMilliseconds)
            {
                // Steps 0, 2 and 4 show the text and steps 1 and 3 hide it, 250 ms apart. For
                // example, if the flash is prepared at 1000 ms, steps run after 1250, 1500, 1750,
                // 2000 and 2250, and ChangeState follows after 2500.
                if (_flashBaseNameCycle < 5)
                {
                    if (_flashBaseNameCycle % 2 == 0)
                    {
                        _location.SetMapText(true);
                    }
                    else
                    {
                        _location.SetMapText(false);
                    }
                    _flashBaseNameCycle++;
                    _dNextMSCycle = gameTime.TotalGameTime.TotalMilliseconds + 250;
                }
                else
                {
                    _location.SetMapText(false);
                    // now we need to advance to next state.
                    ChangeState();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            TimerUpdate();
            // The first call only prepares the flash; flashing begins on later frames.
            if (bFirstUpdate == true)
            {                
                PrepareBaseNameFlash(gameTime);                
                OnFirstUpdate();
            }
            else if (bStateChanged == false)
            {
                CycleBaseNameFlash(gameTime);
            }
        }
    }
}
