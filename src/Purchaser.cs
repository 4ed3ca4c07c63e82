/*
 * Connects game modules to Unity IAP, selling each as a non-consumable product whose id is "full."
 * plus the module id. The constructor registers products and starts store initialization.
 * OnInitialized stores the controller and runs a one-time receipt restore, after which Buy can
 * start a purchase. The store reports results through ProcessPurchase, which unlocks the module,
 * or through OnPurchaseFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : IStoreListener
{
    IStoreController StoreController;
    private bool IsInitializing;

    private static string GetProductId(Module module)
    {
        // ProcessPurchase maps ids back to modules by rebuilding this string for each module, so
        // both sides depend on this one format.
        return $"full.{module.Id}";
    }

    public Purchaser(List<Module> modules) {
        this.IsInitializing = true;
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        var products = modules.Where(t => t.Version == Module._Version.FullNotBought || !t.IsBought()).Select(t => GetProductId(t));
        foreach (var product in products)
        {
            builder.AddProduct(product, ProductType.NonConsumable);
        }
        Debug.Log($"Initializing store with products: {(products.Count() == 0 ? "none" : products.Aggregate((t, y) => $"{t}, {y}"))}");

        // With no products the store is never initialized, so StoreController stays null and Buy
        // throws.
        if (builder.products.Count > 0) {
            UnityPurchasing.Initialize(this, builder);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log($"Store initialized.");
        this.StoreController = controller;
        this.IsInitializing = false;
        foreach (var product in this.StoreController.products.all)
        {
            if (product.definition.type != ProductType.NonConsumable)
            {
                throw new System.Exception("We sell only non consumables.");
            }
        }

        // Runs only while the restoredPurchases PlayerPrefs flag is unset.
        if(MayBeUnrestoredPurchases()){
            RestoreBoughtModules(Game.Me.Modules);
        }
    }

    private void RestoreBoughtModules(List<Module> modules)
    {
        int count = 0;

        foreach (var module in modules.Where(t => t.Version == Module._Version.FullNotBought)) {
            // A receipt on the matching store product marks the module bought.
            if (this.StoreController.products.WithStoreSpecificID(GetProductId(module)).hasReceipt) {
                module.SetIsBought();
                count++;
            }
        }

        // The flag is set even when nothing was restored, so the receipt scan runs at most once
        // while PlayerPrefs keep the key.
        PlayerPrefs.SetInt("restoredPurchases", 1);

        if (count > 0) {
            Game.Me.RefreshModules(); 
        }
    }

    private bool MayBeUnrestoredPurchases()
    {
        return PlayerPrefs.GetInt("restoredPurchases", 0) == 0;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        throw new Exception("There is a problem with shop: " + error.ToString());
    }

    /// <summary>
    /// Throws instead of queueing when the store is not ready, the id is unknown or the product
    /// can't be bought; the outcome arrives later in ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    internal void Buy(Module module)
    {
        if (!IsInitialized())
        {
            throw new Exception("Payments are not initialized.");
        }

        var product = this.StoreController.products.WithID(Purchaser.GetProductId(module));
        if (product == null)
        {
            throw new Exception("There is no product with id: " + Purchaser.GetProductId(module));
        }
        if (!product.availableToPurchase)
        {
            throw new Exception($"Product {product.definition.id} is not available for purchase.");
        }

        this.StoreController.InitiatePurchase(product);
    }

    /// <summary>
    /// Marks the module bought, refreshes the module list, shows an unlocked popup and logs the
    /// purchase to analytics before returning Complete, which tells the store the transaction is
    /// finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("purchase of product: " + e.purchasedProduct.definition.id + " is processed.");
        var p = e.purchasedProduct;
        if (p.definition.type != ProductType.NonConsumable)
        {
            throw new System.Exception("We sell only non consumables. Will crash now.");
        }

        var module = Game.Me.Modules.FirstOrDefault(t => Purchaser.GetProductId(t) == p.definition.id);
        if (module == null)
        {
            throw new Exception("There is no module with id: " + p.definition.id);
        }

        Debug.Log("Setting is bought and refreshing panel select module.");
        module.SetIsBought();
        Game.Me.RefreshModules();

        var popup = Game.Me.CreatePopup();
        popup.Init(new List<Element> { new Element.Text(Game.Me.T9Gui.T("adventure.was.unlocked").Replace("{name}", Game.Me.T9Modules.T(module.Name))) }, new Popup.Attributes { DefaultButton = Element.Button.Toggle });
        Game.Me.ActualAnalytics.Purchase(p.transactionID, p.definition.id, p.definition.type.ToString());
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        // A user cancel, a declined payment and a duplicate transaction end quietly; any other
        // reason throws.
        if (p == PurchaseFailureReason.UserCancelled || p == PurchaseFailureReason.PaymentDeclined || p == PurchaseFailureReason.DuplicateTransaction)
        {
            return;
        }
        else
        {
            throw new Exception($"There is a problem with purchase: {i.definition.id}, reason: {p}");
        }
    }

    /// <summary>
    /// Ready only after OnInitialized has stored a controller and cleared IsInitializing.
    /// </summary>
    private bool IsInitialized()
    {
        if (this.StoreController == null)
        {
            return false;
        }
        if (this.IsInitializing) {
            return false;
        }
        return true;
    }
}
