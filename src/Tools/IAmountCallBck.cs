/*
 * Callback contract that hands an implementer an amount, as a string, to show.
 */
using System;

namespace FenteVia.Tools
{
    public interface IAmountCallBck
    {
        void updateView(String amount);
    }
}
