/*
 * Two static hashtables, primary and secondary, shared assembly-wide.
 */
using System.Collections;

internal class ParameterTables
{
  internal static Hashtable PrimaryTable;
  internal static Hashtable SecondaryTable;
}
