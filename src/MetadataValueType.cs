/*
 * Tags a value's type as float, int or string, numbered 0 to 2 in order.
 */
using System;

[Serializable]
public enum MetadataValueType
{
    Float,
    Int,
    String
}
