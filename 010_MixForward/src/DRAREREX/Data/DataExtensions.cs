/*
 * Extension forms of the argument guard and the event call, so that a value or a sender can
 * use them directly: plugin.CheckNull(), this.Call(handler, e).
 */
using System;
using DRAREREX.Misc;

namespace DRAREREX.Data
{
    public static class DataExtensions
    {
        public static T CheckNull<T>(this T entity)
        {
            return ParameterHelper.CheckNull(entity);
        }

        public static void Call<T>(this object sender, EventHandler<T> handler, T argument)
            where T : EventArgs
        {
            CSU.Call(sender, handler, argument);
        }
    }
}
