using dortelor.tech;

namespace GameServer
{
    /// <summary>
    /// Currency name to amount, such as {"Gold": 100}. Reading a currency that is not held through
    /// the indexer throws an error that names it; get(currency, 0) reads it as 0.
    /// </summary>
    public class CurrencyDict : hhDictionary<string, int>
    {
        public CurrencyDict()
        {
        }

        public CurrencyDict(CurrencyDict other)
        {
            foreach (var pair in other)
            {
                this[pair.Key] = pair.Value;
            }
        }

        public CurrencyDict(string currency, int amount)
        {
            this[currency] = amount;
        }

        public void AddCurrency(CurrencyDict change)
        {
            foreach (var pair in change)
            {
                ChangeCurrency(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// No floor is applied; callers check SufficientFunds first.
        /// </summary>
        public void SubtractCurrency(CurrencyDict change)
        {
            foreach (var pair in change)
            {
                ChangeCurrency(pair.Key, -pair.Value);
            }
        }

        public bool SufficientFunds(CurrencyDict cost)
        {
            foreach (var pair in cost)
            {
                if (this.get(pair.Key, 0) < pair.Value)
                {
                    return false;
                }
            }
            return true;
        }

        public void ChangeCurrency(string currency, int amount)
        {
            this[currency] = this.get(currency, 0) + amount;
        }
    }
}
