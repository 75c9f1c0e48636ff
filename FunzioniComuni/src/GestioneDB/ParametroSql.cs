/*
 * Holds one stored-procedure parameter as a name and value pair, which GestioneDati turns into a
 * command parameter.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace FunzioniComuni.GestioneDB
{
    public class ParametroSql
    {
        private string _Nome;
        private object _Valore;

        public ParametroSql()
        {
        }

        public string Nome
        {
            get
            {
                return _Nome;
            }

            set
            {
                // CompareString treats null and empty as equal, so assigning an empty name over a
                // null one leaves it null.
                if (Operators.CompareString(value, _Nome, false) != 0)
                {
                    _Nome = value;
                }
            }
        }

        public object Valore
        {
            get
            {
                return _Valore;
            }

            set
            {
                _Valore = RuntimeHelpers.GetObjectValue(value);
            }
        }
    }
}
