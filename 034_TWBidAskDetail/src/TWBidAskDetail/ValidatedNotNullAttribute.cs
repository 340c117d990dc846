/*
 * Marker attribute with no members or behavior of its own.
 */
using System;

namespace TWBidAskDetail
{
    public sealed class ValidatedNotNullAttribute : Attribute
    {
        public ValidatedNotNullAttribute()
        {
        }
    }
}
