/*
 * Compares two lists of invoice items and reports which quantities were added and which were
 * removed, packaged as a CheckDifference that PrintChanges can write to the console. Both lists
 * are grouped by the C, UPB, VR and R values. Groups found only in the modified list count as
 * added, and groups found only in the original list count as removed. Groups found in both are
 * matched line by line, and each matched pair contributes only its quantity difference.
 */
using eFiscal.Shared.FiscalService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace eFiscalTray.Fiscalization
{
    public static class CalculateOrderClass
    {
        /// <summary>
        /// Result of CalculateChanges. Its lists are never null, and each list is empty when
        /// nothing falls into it.
        /// </summary>
        public class CheckDifference
        {
            public List<InvoiceItemType> AddedItems { get; set; } = new List<InvoiceItemType>();
            public List<InvoiceItemType> RemovedItems { get; set; } = new List<InvoiceItemType>();
            public List<Tuple<InvoiceItemType, InvoiceItemType>> ChangedRebateItems { get; set; } = new List<Tuple<InvoiceItemType, InvoiceItemType>>();
        }
        public static class CheckCalculator
        {
            /// <summary>
            /// Null lists throw from GroupBy. The input lists are not changed, because only the
            /// ToList copies built for each group are edited. Items placed into the results whole
            /// are the callers' own objects. Quantity differences, by contrast, are new objects.
            /// </summary>
            public static CheckDifference CalculateChanges(List<InvoiceItemType> originalList, List<InvoiceItemType> modifiedList)
            {
                // The anonymous-type key compares C, UPB, VR and R by value, so lines with equal
                // values in all four share one group.
                var originalDictionary = originalList.GroupBy(item => new { item.C, item.UPB, item.VR, item.R })
                                                     .ToDictionary(group => group.Key, group => group.ToList());

                var modifiedDictionary = modifiedList.GroupBy(item => new { item.C, item.UPB, item.VR, item.R })
                                                     .ToDictionary(group => group.Key, group => group.ToList());

                var addedItems = new List<InvoiceItemType>();
                var removedItems = new List<InvoiceItemType>();
                var changedRebateItems = new List<Tuple<InvoiceItemType, InvoiceItemType>>();

                // Calculate added and changed items
                foreach (var modItem in modifiedDictionary)
                {
                    var key = modItem.Key;

                    if (!originalDictionary.ContainsKey(key))
                    {
                        addedItems.AddRange(modItem.Value);
                    }
                    else
                    {
                        var originalItems = originalDictionary[key];

                        foreach (var modItemEntry in modItem.Value)
                        {
                            // Modified entries are paired in order with whatever original entries
                            // remain. For example, originals Q=3 and Q=1 against a single modified
                            // Q=5 pair 3 with 5, which adds 2; the unpaired Q=1 is then removed in
                            // full.
                            var originalItem = originalItems.FirstOrDefault();

                            if (originalItem != null)
                            {
                                // Check for rebate changes
                                if (originalItem.R != modItemEntry.R)
                                {
                                    changedRebateItems.Add(new Tuple<InvoiceItemType, InvoiceItemType>(originalItem, modItemEntry));
                                }

                                // Check for quantity changes
                                if (originalItem.Q < modItemEntry.Q)
                                {
                                    // Records only the extra quantity. Properties not set in this
                                    // initializer keep their default values.
                                    addedItems.Add(new InvoiceItemType
                                    {
                                        N = modItemEntry.N,
                                        C = modItemEntry.C,
                                        UPB = modItemEntry.UPB,
                                        VR = modItemEntry.VR,
                                        R = modItemEntry.R,
                                        UPA = modItemEntry.UPA,
                                        Q = modItemEntry.Q - originalItem.Q
                                    });
                                }
                                else if (originalItem.Q > modItemEntry.Q)
                                {
                                    removedItems.Add(new InvoiceItemType
                                    {
                                        N = originalItem.N,
                                        C = originalItem.C,
                                        UPB = originalItem.UPB,
                                        VR = originalItem.VR,
                                        R = originalItem.R,
                                        UPA = originalItem.UPA,
                                        Q = originalItem.Q - modItemEntry.Q
                                    });
                                }

                                // Removing the paired original lets the next modified entry take
                                // the following original. Once the group runs out, later entries
                                // are added whole.
                                originalItems.Remove(originalItem);
                            }
                            else
                            {
                                addedItems.Add(modItemEntry);
                            }
                        }

                        // Originals that no modified entry claimed have fallen out of the order,
                        // so they count as removed.
                        if (originalItems.Any())
                        {
                            removedItems.AddRange(originalItems);
                        }
                    }
                }

                // Calculate removed items
                foreach (var origItem in originalDictionary)
                {
                    var key = origItem.Key;

                    // Keys present in both lists were settled in the first loop, so the lists it
                    // edited are not read again here.
                    if (!modifiedDictionary.ContainsKey(key))
                    {
                        removedItems.AddRange(origItem.Value);
                    }
                }

                return new CheckDifference
                {
                    AddedItems = addedItems,
                    RemovedItems = removedItems,
                    ChangedRebateItems = changedRebateItems
                };
            }

            /// <summary>
            /// The headings are written even when a list is empty. Added and removed items are
            /// printed through their own string form.
            /// </summary>
            public static void PrintChanges(CheckDifference diff)
            {
                Console.WriteLine("Added Items:");
                foreach (var item in diff.AddedItems)
                {
                    Console.WriteLine($"- {item}");
                }

                Console.WriteLine("\nRemoved Items:");
                foreach (var item in diff.RemovedItems)
                {
                    Console.WriteLine($"- {item}");
                }

                Console.WriteLine("\nChanged Rebate Items:");
                foreach (var change in diff.ChangedRebateItems)
                {
                    var oldItem = change.Item1;
                    var newItem = change.Item2;
                    // R is printed with a percent sign as the rebate. The item's identifying
                    // values come from the old item.
                    Console.WriteLine($"- {oldItem.C}, {oldItem.UPB}, {oldItem.VR}, {oldItem.R} (Old Rebate: {oldItem.R}%, New Rebate: {newItem.R}%)");
                    Console.WriteLine($"  Old Effective Price: {oldItem.UPA}, New Effective Price: {newItem.UPA}");
                }
            }
        }
    }
}
