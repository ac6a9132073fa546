/*
 * Shows a synced price on a text element and lets the server hide that text. Deactivate clears the
 * synced flag and broadcasts an RPC that hides the text on clients that are already connected.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class Price : NetworkBehaviour
{
    [Header("Настройки цены")]
    [SyncVar] public float MoneyPrice;

    [SyncVar] private bool isActive = true;

    [Header("UI элементы")]
    public TMP_Text priceText;

    void Start()
    {
        UpdatePriceText();
    }

    void UpdatePriceText()
    {
        if (priceText != null)
        {
            // Example: a price of 25 is shown as "25 VHS".
            priceText.text = MoneyPrice.ToString() + " VHS";
            priceText.gameObject.SetActive(isActive); // вошедший позже клиент не получал RpcDeactivate
        }
    }

    [Server]
    public void Deactivate()
    {
        // Setting the SyncVar on the server is what lets IsActive and later UpdatePriceText calls
        // see the new state.
        isActive = false;

        RpcDeactivate();
    }

    [ClientRpc]
    void RpcDeactivate()
    {
        isActive = false;
        if (priceText != null)
        {
            priceText.gameObject.SetActive(false);
        }
    }

    public bool IsActive()
    {
        return isActive;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        UpdatePriceText();
    }
}
