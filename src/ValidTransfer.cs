/*
 * Predicate type returning a bool for a source and destination ItemSlot pair.
 */
using UnityEngine;

public delegate bool ValidTransfer(ItemSlot source, ItemSlot dest);
