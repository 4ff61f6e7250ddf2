/*
 * Holds one shared default cutoff span of ten days.
 */
using System;

namespace Vallenex.Core.Common.Model
{
   public static class Consts
    {
        public static readonly TimeSpan DefaultCutoffTimeSpan = TimeSpan.FromDays(10.0);
    }
}
