using System.Linq;

namespace Alpha.UtilidadesCalnonix.GeneralLIb.Util
{
    public static class StringUtil
    {
        /// <summary>
        /// A CUIT is 11 digits; the last is 11 minus the weighted sum of the first ten mod 11, where 11 gives 0
        /// and 10 is never valid.
        /// </summary>
        public static bool IsValidCuit(string cuit)
        {
            if (cuit.Length != 11 || !cuit.All(C => C >= '0' && C <= '9'))
            {
                return false;
            }
            var Pesos = new[] { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            var Suma = Enumerable.Range(0, 10).Sum(I => (cuit[I] - '0') * Pesos[I]);
            var Digito = 11 - Suma % 11;
            return (Digito == 11 ? 0 : Digito) == cuit[10] - '0';
        }
    }
}
