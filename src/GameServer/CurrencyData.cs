/*
 * Holds a currency balance and changes it by replacing, adding or subtracting a CurrencyDict. Each
 * change first snapshots the old balance, then may raise the static onCurrencyBalanceChanged event
 * with old, new and the nonzero per-currency differences, and then calls an optional one-shot
 * callback with old and new. Create seeds the balance from the tuning start currency plus Energy
 * without raising the event.
 */
using System;
using dortelor.tech;
using JsonFx.Json;
using GameServer.Match3;

using Newtonsoft.Json;

namespace GameServer
{
    public class CurrencyData
    {
        public CurrencyDict balance { get; set; }
        /// <summary>
        /// Static, so one subscriber hears the changes of every CurrencyData instance; the
        /// arguments are team id, previous balance, new balance and the differences.
        /// </summary>
        public static event Action<string, CurrencyDict, CurrencyDict, CurrencyDict> onCurrencyBalanceChanged;

        public CurrencyData()
        {
            balance = new CurrencyDict();
        }

        internal void SetBalance(string teamid, CurrencyDict balance, bool fireChangedEvent, Action<string, CurrencyDict, CurrencyDict> onCurrencyBalanceChangedOneShot)
        {
            CurrencyDict prevBalance = new CurrencyDict(this.balance);
            this.balance = new CurrencyDict(balance);
            if (fireChangedEvent)
            {
                CurrencyBalanceChanged(teamid, prevBalance, this.balance);
            }
            if (onCurrencyBalanceChangedOneShot != null)
            {
                // The callback gets this.balance itself, so it sees any later changes to the
                // balance.
                onCurrencyBalanceChangedOneShot(teamid, prevBalance, this.balance);
            }
        }

        internal void Create(CommandContext context)
        {
            // this is UserConfigTuningData.StartCurrency
            var startCurrency = new CurrencyDict(context.tuning.userConfig.StartCurrency);
            // Energy comes from the energy tuning's InitialCount, so a start currency that already
            // holds it is rejected.
            if (startCurrency.ContainsKey("Energy"))
            {
                throw new InvalidCommandException("Energy already defined!");
            }
            startCurrency.Add("Energy", context.tuning.energy.InitialCount);
            SetBalance("", startCurrency, false, null);
        }

        internal void AddToBalance(string teamid, CurrencyDict currencyChange, bool fireChangedEvent, Action<string, CurrencyDict, CurrencyDict> onCurrencyBalanceChangedOneShot = null)
        {
            // The copy is needed because AddCurrency changes balance in place; without it previous
            // and new would be the same object.
            CurrencyDict prevBalance = new CurrencyDict(this.balance);
            balance.AddCurrency(currencyChange);
            if (fireChangedEvent)
            {
                CurrencyBalanceChanged(teamid, prevBalance, this.balance);
            }
            if (onCurrencyBalanceChangedOneShot != null)
            {
                onCurrencyBalanceChangedOneShot(teamid, prevBalance, this.balance);
            }
        }

        internal void SubtractFromBalance(string teamid, CurrencyDict currencyChange, bool fireChangedEvent, Action<string, CurrencyDict, CurrencyDict> onCurrencyBalanceChangedOneShot = null)
        {
            CurrencyDict prevBalance = new CurrencyDict(this.balance);
            balance.SubtractCurrency(currencyChange);
            if (fireChangedEvent)
            {
                CurrencyBalanceChanged(teamid, prevBalance, this.balance);
            }
            if (onCurrencyBalanceChangedOneShot != null)
            {
                onCurrencyBalanceChangedOneShot(teamid, prevBalance, this.balance);
            }
        }

        private void CurrencyBalanceChanged(string teamid, CurrencyDict previousBalance, CurrencyDict newBalance)
        {
            // Only keys in the new balance are visited, so a key present only in previousBalance
            // gives no entry. Example: previous {Gold: 10}, new {Gold: 15, Gems: 3} gives changes
            // {Gold: 5, Gems: 3}; an unchanged key is left out.
            var changes = new CurrencyDict();

            foreach(var newCurrency in balance)
            {
                int oldValue = previousBalance.get(newCurrency.Key, 0);
                int change = newCurrency.Value - oldValue;
                if (change != 0)
                {
                    changes[newCurrency.Key] = change;
                }
            }

            if (CurrencyData.onCurrencyBalanceChanged != null)
            {
                CurrencyData.onCurrencyBalanceChanged(teamid, previousBalance, newBalance, changes);
            }
        }
    }
}
