/*
 * Keeps the PavementMarkings item type library and its PMTIT item type in the active DGN file, and
 * tags elements with pay-item data. Create makes sure the library and item type exist, and it adds
 * the Alignment property to an item type that lacks it. Attach then applies the item to an element
 * and fills in pay item number, description, unit, side, length, stripe and skip length and
 * alignment. It takes these from the stripe definition chosen by Side and from the pay-item
 * database. AttachAlignment rewrites only the Alignment value on an element already tagged. Create
 * has to run first, because Attach returns without a change when the library or item type is
 * missing.
 */
using System;
using System.Linq;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;


using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.CifNET.GeometryModel.SDK;

using BentleyInt = Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using System.Windows.Forms;
using PavementMarkingTool;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using System.Windows;
using System.Windows.Interop;
using Bentley.ECObjects;
using System.Windows.Media.TextFormatting;

namespace PavementMarkingTool
{
    public class PayItemItemTypes
    {
        /// <summary>
        /// Item type name shared by Create, Attach, AttachAlignment and the property updates, so
        /// they all address the same item type inside the library.
        /// </summary>
        string PayItemName
        {
            get { return "PMTIT"; }
        }

        /// <summary>
        /// Chooses which stripe definition pm returns and is also written verbatim to the Side
        /// property; the values pm recognises are stripe00 to stripe05, inside and outside.
        /// </summary>
        string Side { get; set; }

        string LibraryName { get { return "PavementMarkings"; } }

        /// <summary>
        /// Maps Side to one of the Program stripe definitions by exact string match; any other
        /// value, including null, falls back to oStripe, the same result as "outside".
        /// </summary>
        PavementMarking pm
        {
            get
            {
                if (Side == "stripe00")
                {
                    return Program.Stripe00;
                }
                else if (Side == "stripe01")
                {
                    return Program.Stripe01;
                }
                else if (Side == "stripe02")
                {
                    return Program.Stripe02;
                }
                else if (Side == "stripe03")
                {
                    return Program.Stripe03;
                }
                else if (Side == "stripe04")
                {
                    return Program.Stripe04;
                }
                else if (Side == "stripe05")
                {
                    return Program.Stripe05;
                }
                else if (Side == "inside")
                {
                    return Program.iStripe;
                }
                else if (Side == "outside")
                {
                    return Program.oStripe;
                }

                return Program.oStripe;
            }
        }

        /// <summary>
        /// Gives the stored alignment name only when a name is set, association is switched on and
        /// the alignment still exists; otherwise it gives an empty string. A stale name is also
        /// cleared from the setting, so later reads stop at the first check.
        /// </summary>
        private string AssocAlignmentName
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.userSelectedAlignment))
                {
                    return string.Empty;
                }

                if (!Properties.Settings.Default.userAssocAlignment)
                {
                    return string.Empty;
                }

                if (!AlignmentUtility.AlignmentExists(Properties.Settings.Default.userSelectedAlignment))
                {
                    Properties.Settings.Default.userSelectedAlignment = string.Empty;
                    return string.Empty;
                }

                return Properties.Settings.Default.userSelectedAlignment;
            }
        }

        /// <summary>
        /// Formats the length with four decimals, e.g. a length of 12.5 gives "12.5000". Complex
        /// elements get an empty string, and any other type, such as a line string, gets "0.0000".
        /// </summary>
        private string GetLengthFromElement(Bentley.Interop.MicroStationDGN.Element element)
        {
            if (element.IsLineElement())
            {
                    return element.AsLineElement().Length.ToString("F4");
            }
            else if (element.IsArcElement())
            {
                    return element.AsArcElement().Length.ToString("F4");
            }
            else if (element.IsComplexElement())
            {
                return "";
            }
            return "0.0000";
        }

        /// <summary>
        /// Takes the first pay item whose ID equals the given number and returns its unit text.
        /// When nothing matches, the member access throws; inside Attach that exception is caught
        /// and logged before any item is applied.
        /// </summary>
        private string GetUnitOfMeasureFromAECMerge(string payitemnumber)
        {
            var pitem = Program.aecdb.payItems.FirstOrDefault(item => item.payItemID.ID == payitemnumber);
            return pitem.unitOfMeasure.units;
        }

        /// <summary>
        /// Finds the element in the active model by its 64-bit ID. Returns false when it is not
        /// there or carries no PMTIT item, and true otherwise, even when the item has no Alignment
        /// property to update.
        /// </summary>
        public bool AttachAlignment(BentleyInt.Element element)
        {
            long id64 = element.ID64;
            ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id64);
            Bentley.DgnPlatformNET.Elements.Element e = Program.ActiveDgnModel.FindElementById(elementId);

            if (e == null)
            {
                return false;
            }

            CustomItemHost cih = new CustomItemHost(e, false);

            IDgnECInstance pmInstance = cih.GetCustomItem(LibraryName, PayItemName);

            if (pmInstance == null)
            {
                return false;
            }

            string pName = "Alignment";
            // Each property name goes through EC name encoding before lookup, since names such as
            // "Pay Item" or "Stripe Length" contain spaces that EC property names cannot hold.
            ECNameValidation.EncodeToValidName(ref pName);

            var propertyValue = pmInstance.GetPropertyValue(pName);

            if (propertyValue != null)
            {
                // An empty string is written when association is off or the alignment is gone,
                // which clears any earlier value.
                propertyValue.StringValue = AssocAlignmentName;
                pmInstance.WriteChanges();
            }

            return true;
        }

        /// <summary>
        /// Tags one element with the PMTIT item and writes each property the instance exposes,
        /// committing after every single write. Properties missing from the item type are skipped.
        /// The method returns quietly when the library, item type or instance is unavailable, and
        /// it logs any exception.
        /// </summary>
        public void Attach(BentleyInt.Element element)
        {
            try
            {
                long id64 = element.ID64;
                ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id64);
                Bentley.DgnPlatformNET.Elements.Element e = Program.ActiveDgnModel.FindElementById(elementId);


                // Read before the library is opened, so a pay item missing from the database stops
                // the method before anything is applied; the same number is written to both Pay
                // Item and PayItemNumber.
                var pitemNumber = pm.PavementPayItem.attributes.Id;
                var uom = GetUnitOfMeasureFromAECMerge(pitemNumber);
                

                using (ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile))
                {
                    if (library == null)
                        return;

                    ItemType itemType = library.GetItemTypeByName(PayItemName);

                    if (itemType == null)
                    {
                        return;
                    }

                    CustomItemHost cih = new CustomItemHost(e, false);


                    IDgnECInstance pmInstance = cih.GetCustomItem(LibraryName, PayItemName);

                    // Applying the item only when none is present keeps a single PMTIT instance
                    // per element, so calling Attach again overwrites the earlier values.
                    if (pmInstance == null)
                    {
                        pmInstance = cih.ApplyCustomItem(itemType);
                    }

                    if (pmInstance == null)
                    {
                        return;
                    }

                    string pName = "Pay Item";
                    ECNameValidation.EncodeToValidName(ref pName);

                    var propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null)
                    {
                        propertyValue.StringValue = pitemNumber;
                        pmInstance.WriteChanges();
                    }

                    pName = "PayItemDescription";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null && pm != null)
                    {
                        propertyValue.StringValue = pm.PavementPayItem.attributes.Description;
                        pmInstance.WriteChanges();
                    }

                    pName = "UnitOfMeasure";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null)
                    {
                        propertyValue.StringValue = uom;
                        pmInstance.WriteChanges();
                    }

                    pName = "PayItemNumber";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null)
                    {
                        propertyValue.StringValue = pitemNumber;
                        pmInstance.WriteChanges();
                    }

                    pName = "Side";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null)
                    {
                        propertyValue.StringValue = Side;
                        pmInstance.WriteChanges();
                    }

                    pName = "Length";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null)
                    {
                        // Length is measured on the interop element that was passed in, not on the
                        // platform element found by ID.
                        propertyValue.StringValue = GetLengthFromElement(element);
                        pmInstance.WriteChanges();
                    }

                    pName = "Stripe Length";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null && pm != null)
                    {
                        propertyValue.StringValue = pm.StripeLength.ToString();
                        pmInstance.WriteChanges();
                    }

                    pName = "Skip Length";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null && pm != null)
                    {
                        propertyValue.StringValue = pm.SkipLength.ToString();
                        pmInstance.WriteChanges();
                    }

                    pName = "Alignment";
                    ECNameValidation.EncodeToValidName(ref pName);

                    propertyValue = pmInstance.GetPropertyValue(pName);

                    if (propertyValue != null)
                    {
                        // Reports the previous Alignment value before it is replaced.
                        Active.InfoMessage("[" + propertyValue.Property.Name + "] = " + propertyValue.StringValue);
                        propertyValue.StringValue = AssocAlignmentName;
                        pmInstance.WriteChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        

        /// <summary>
        /// Does nothing when the property already exists; otherwise adds a string property with an
        /// empty default and writes the whole library back to the file.
        /// </summary>
        private void CreateNewProperty(ItemType itemType, string propertyName)
        {
            var prop = itemType.GetPropertyByName(propertyName);

            if (prop != null)
                return;

            var property = itemType.AddProperty(propertyName);
            property.Type = CustomProperty.TypeKind.String;
            property.DefaultValue = "";

            itemType.Library.Write();
        }

        /// <summary>
        /// Visits every graphic element in the active model and sets the named property to empty on
        /// each one carrying a PMTIT item; elements without the item are left untouched.
        /// </summary>
        private void UpdateElementsWithNewProperty(ItemType itemType, string propertyName)
        {
            if (itemType == null)
                return;
            var prop = itemType.GetPropertyByName(propertyName);

            if (prop == null)
                return;

            var collection = Program.ActiveDgnModel.GetGraphicElements();

            foreach (var element in collection)
            {
                IDgnECInstance dgnECInstance = new CustomItemHost(element, false).GetCustomItem(LibraryName, PayItemName);

                if (dgnECInstance != null)
                {
                    ECNameValidation.EncodeToValidName(ref propertyName);

                    IECPropertyValue alignment = dgnECInstance.GetPropertyValue(propertyName);

                    if (alignment != null)
                    {
                        alignment.StringValue = "";
                        dgnECInstance.WriteChanges();

                    }
                }
            }
        }

        /// <summary>
        /// Either upgrades an existing item type or builds a new one with all properties; every
        /// exception is logged, never thrown.
        /// </summary>
        private void CreatePayItemProperties(ItemTypeLibrary library)
        {
            try
            {

                if (library == null)
                    return;
                

                ItemType itemType = library.GetItemTypeByName(PayItemName);

                // An existing item type only gains the Alignment property, and every tagged
                // element's Alignment is set to empty when the property is new.
                if (itemType != null)
                {
                    var propertyName = "Alignment";
                    if (itemType.GetPropertyByName(propertyName) != null)
                        return;
                    CreateNewProperty(itemType, propertyName);
                    UpdateElementsWithNewProperty(itemType, propertyName);

                    return;

                }

                // For a new item type, nine string properties are added with priorities running
                // from 9 for PayItemNumber down to 1 for Alignment. UnitOfMeasure defaults to "LF"
                // and the rest default to empty.
                itemType = library.AddItemType(PayItemName);

                if (itemType == null)
                {
                    Program.Log("ERROR CREATING ITEM TYPE AND PROPERTIES: " + PayItemName);
                    return;
                }

                var property = itemType.AddProperty("PayItemNumber");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 9;

                property = itemType.AddProperty("PayItemDescription");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 8;

                property = itemType.AddProperty("UnitOfMeasure");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "LF";
                property.Priority = 7;

                property = itemType.AddProperty("Pay Item");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 6;

                property = itemType.AddProperty("Side");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 5;

                property = itemType.AddProperty("Length");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 4;

                property = itemType.AddProperty("Stripe Length");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 3;

                property = itemType.AddProperty("Skip Length");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 2;

                property = itemType.AddProperty("Alignment");
                property.Type = CustomProperty.TypeKind.String;
                property.DefaultValue = "";
                property.Priority = 1;

                // One write saves the new item type and all its properties; if any earlier step
                // throws, the catch logs it and this write never happens.
                library.Write();
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Returns true whenever no exception is thrown, including when the helper reports that the
        /// library could not be created; it returns false only after logging an exception.
        /// </summary>
        public bool Create()
        {
            try
            {
                string outputstring = string.Empty;

                using (var library = ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile))
                {
                    if (library != null)
                    {
                        // An existing library is only checked or upgraded here, and the method
                        // returns without touching the creation path.
                        CreatePayItemProperties(library);
                        return true;
                    }

                    if (ItemTypeHelpers.CreateNewLibrary(LibraryName, out outputstring))
                    {
                        Program.Log(outputstring);

                        // The new library is looked up again by name before its item type and
                        // properties are added.
                        using (var newLibrary = ItemTypeHelpers.GetItemTypeLibarayByName(LibraryName))
                        {
                            if (newLibrary != null)
                            {
                                CreatePayItemProperties(newLibrary);
                            }
                        }
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
            return false;
        }

        /// <summary>
        /// Defaults to the inside stripe, so pm resolves to iStripe.
        /// </summary>
        public PayItemItemTypes()
        {
            Side = "inside";
        }

        /// <summary>
        /// The side is kept as given; a value pm does not recognise resolves to oStripe but is
        /// still written unchanged to the Side property.
        /// </summary>
        public PayItemItemTypes(string side)
        {
            Side = side;
        }
    }
}
