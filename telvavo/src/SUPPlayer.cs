/*
 * Counts one player's wins, shots and catches. Each Add method bumps one counter, and Reset clears
 * shots and catches while keeping wins unless told otherwise.
 */
using telvavo;
using velralix;

namespace telvavo
{

    public class SUPPlayer
    {
        private int _wins;
        private int _shots;
        private int _caughts;


        public void AddCaught()
        { 
            ++_caughts;
        }

        public void AddShot()
        {
            ++_shots;
        }

        public void AddWin()
        {
            ++_wins;
        }

        public void Reset(bool b_wins_too)
        { 
            _caughts = _shots = 0;
            if (b_wins_too) _wins = 0;
        }

        public int Wins { get { return _wins; } }
        public int Shots { get { return _shots; } }
        public int Caughts { get { return _caughts; } }
    }

}
