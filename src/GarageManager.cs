/*
 * Runs a car garage screen. On enable it picks a car that fits the game mode, freezes it and
 * records the selection; on disable it either commits that selection or restores it. GetNextCarIx
 * and GetPreviousCarIx step through Manager's infoCarPrefabs and show or hide the Next and Prev
 * buttons. In ChaseMode they only count police cars and in EscapeMode only non-police cars.
 * UpdateBuyGUI sets the price, Buy and Select controls from the current car's bought flag and the
 * balance. UnlockSelected debits the price and respawns the car as bought. wasPoliceAtInit and
 * _selectedCarIndexAtInit carry state from enable to disable.
 */
using UnityEngine;

public class GarageManager : MonoBehaviour
{
	// Public member data

    public GUIMenuLogic guiMenuLogic;
    /// <summary>
    /// Reset to false on each enable. If it is true when the component is disabled, ExitGarage
    /// restores the police and common selections from the values recorded at init.
    /// </summary>
    [HideInInspector] public bool cancel;

	[Header("UI")]
	public UIButton BtSelectCar;
	public UIButton btBuy;
	public UISprite spPrice;
	public UILabel lbPrice;
	public UILabel lbCredits;
	public UIButton btNextCar;
	public UIButton btPrevCar;

    // Private member data
    private bool wasPoliceAtInit;
	/// <summary>
	/// Holds Manager's current car index taken on enable and stays -1 until the first enable.
	/// ExitGarage puts this car back when cancelling or when leaving on an unbought car.
	/// </summary>
	private int _selectedCarIndexAtInit = -1;

    //Unity event functions

	void OnEnable()
	{
        InitializeGarageCars();
	}

	/// <summary>
	/// Leaving the garage is tied to disabling, so each enable and disable pair brackets one garage
	/// visit.
	/// </summary>
	void OnDisable()
	{
		ExitGarage();
	}

	void Start()
	{
	}

	void Update()
	{
	}

	// Private functions

    void InitializeGarageCars()
    {
        Debug.Log("GarageManager >> InitializeGarageCars");
			// In ChaseMode and EscapeMode the shown car is swapped for the stored police or common
			// car when its police flag does not fit the mode. In free mode the shown car is kept
			// and its flag is recorded.
			if(MySingleton<Manager>.Instance.gameMode == Manager.GameMode.ChaseMode)
			{
				Debug.Log("GarageManager >> InitializeGarageCars >> ChaseMode ");
                this.wasPoliceAtInit = true;
				if(!guiMenuLogic.currentCar.GetComponent<InfoCar>().police)
				{
	                Debug.Log("GarageManager >> InitializeGarageCars >> ChaseMode: " +  MySingleton<Manager>.Instance.indexCurrentPoliceCar);
					guiMenuLogic.PutCar(MySingleton<Manager>.Instance.indexCurrentPoliceCar, guiMenuLogic.currentCar.transform);
				}
			}
			else if(MySingleton<Manager>.Instance.gameMode == Manager.GameMode.EscapeMode)
			{
				Debug.Log("GarageManager >> InitializeGarageCars >> EscapeMode ");
                this.wasPoliceAtInit = false;
				if(guiMenuLogic.currentCar.GetComponent<InfoCar>().police)
				{
	                Debug.Log("GarageManager >> InitializeGarageCars >> ChaseMode: " +  MySingleton<Manager>.Instance.indexCurrentCommonCar);
                    guiMenuLogic.PutCar(MySingleton<Manager>.Instance.indexCurrentCommonCar, guiMenuLogic.currentCar.transform);
				}
			}			
			else
			{
				Debug.Log("GarageManager >> InitializeGarageCars >> FreeMode ");
				InfoCar infoCar = guiMenuLogic.currentCar.GetComponent<InfoCar>();
				this.wasPoliceAtInit = infoCar.police;
            }

        // Freezes all movement and rotation so physics does not move the displayed car while
        // browsing.
        this.guiMenuLogic.currentCar.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        this.cancel = false;

		// Read after any PutCar above, so it records Manager's index as it stands at this point.
		this._selectedCarIndexAtInit = MySingleton<Manager>.Instance.indexCurrentCar;

        UpdateBuyGUI();

        // Called with moving false only to set the Next/Prev buttons for the current car. The index
        // returned is not used.
        this.GetNextCarIx(MySingleton<Manager>.Instance.indexCurrentCar, 0, false);
        this.GetPreviousCarIx(MySingleton<Manager>.Instance.indexCurrentCar, 0, false);
    }

	void ExitGarage()
	{
		InfoCar infoCar = guiMenuLogic.currentCar.GetComponent<InfoCar>();
        // Cancelling, or leaving on an unbought car, restores the selection; leaving on a bought
        // car commits Manager's current index.
        if (cancel || !infoCar.isBought)
        {
			// Both branches write the same values and differ only in which slot is written first.
			if(infoCar.police)
			{
				// Without cancel both slots fall back to fixed indices, police 1 and common 0.
				// With cancel, the slot that matches wasPoliceAtInit gets the init index and the
				// other slot gets its fixed index. For example, wasPoliceAtInit false with init
				// index 5 gives police 1 and common 5.
				SettingsManager.SetCurrentPoliceCarSelected(this.cancel ? (this.wasPoliceAtInit ? this._selectedCarIndexAtInit : 1) : 1);
				SettingsManager.SetCurrentCommonCarSelected(this.cancel ? (this.wasPoliceAtInit ? 0 : this._selectedCarIndexAtInit) : 0);
			}
			else
			{
				SettingsManager.SetCurrentCommonCarSelected(this.cancel ? (this.wasPoliceAtInit ? 0 : this._selectedCarIndexAtInit) : 0);
				SettingsManager.SetCurrentPoliceCarSelected(this.cancel ? (this.wasPoliceAtInit ? this._selectedCarIndexAtInit : 1) : 1);
			}

            Debug.Log("GarageManager >> ExitGarage >> Police:  " +  MySingleton<Manager>.Instance.indexCurrentPoliceCar + " - Thief: " + MySingleton<Manager>.Instance.indexCurrentCommonCar);
            // Swaps the shown car back to the one selected at init, placed at the current car's
            // transform.
            this.guiMenuLogic.PutCar(this._selectedCarIndexAtInit, infoCar.transform);						
		}
        else
        {
			// Commits the index as the overall selection and also into the police or common slot
			// that matches the car's own flag.
			SettingsManager.SetCurrentCarSelected(MySingleton<Manager>.Instance.indexCurrentCar);
			if(infoCar.police)
				SettingsManager.SetCurrentPoliceCarSelected(MySingleton<Manager>.Instance.indexCurrentCar);
			else
				SettingsManager.SetCurrentCommonCarSelected(MySingleton<Manager>.Instance.indexCurrentCar);					
        }
    }

    /// <summary>
    /// skip counts matching cars to pass over. Returns -1 when there are none. With moving set (a
    /// click that moves to the result), it runs once more from the result so Next hides when
    /// nothing lies beyond.
    /// </summary>
    public int GetNextCarIx(int sourceIndex, int skip, bool moving = true)
    {
        // Moving forward leaves the source car behind, so Prev is shown here. GetPreviousCarIx
        // hides it again when nothing lies behind.
        NGUITools.SetActive(this.btPrevCar.gameObject, true);

        int iNext = -1;
        if (MySingleton<Manager>.Instance.gameMode == Manager.GameMode.ChaseMode)
        {
            // Example with police flags F,T,F,T,T, source 0 and skip 1: index 1 matches and uses
            // up the skip, then index 3 matches with no skips left, so 3 is returned.
            int i = sourceIndex + 1;
            int skipsLeft = skip;
            while( i < MySingleton<Manager>.Instance.infoCarPrefabs.Length)
            {
                if (MySingleton<Manager>.Instance.infoCarPrefabs[i].police == true)
                {
                    if (skipsLeft == 0)
                    {
                        iNext = i;
                        break;
                    }
                    skipsLeft--;
                }
                i++;
            }
        }
		else if (MySingleton<Manager>.Instance.gameMode == Manager.GameMode.EscapeMode)
        {
            int i = sourceIndex + 1;
            int skipsLeft = skip;
            while( i < MySingleton<Manager>.Instance.infoCarPrefabs.Length)
            {
				if (MySingleton<Manager>.Instance.infoCarPrefabs[i].police == false)
                {
                    if (skipsLeft == 0)
                    {
                        iNext = i;
                        break;
                    }
                    skipsLeft--;
                }
                i++;
            }
        }
        else
        {
            // Free mode counts every car. With 5 cars, source 2 and skip 1 gives 4, while source 3
            // and skip 1 fails the test and gives -1.
            if (sourceIndex < MySingleton<Manager>.Instance.infoCarPrefabs.Length - 1 - skip)
                iNext = sourceIndex + 1 + skip;
        }

        if (iNext == -1)
        {
            // Next is only hidden here; GetPreviousCarIx turns it on again on a moving call.
            NGUITools.SetActive(this.btNextCar.gameObject, false);
        }
        else
        {
            // The check from the result uses the same skip with moving false, so the recursion
            // stops after one level and only updates Next.
            if (moving)
                this.GetNextCarIx(iNext, skip, false);
        }

        return iNext;
    }

    public int GetPreviousCarIx(int sourceIndex, int skip, bool moving = true)
    {
        // Moving back always leaves the source car ahead, so Next is enabled. The moving-false call
        // from InitializeGarageCars leaves Next as GetNextCarIx set it.
        if (moving)
            NGUITools.SetActive(this.btNextCar.gameObject, true);

        int iPrev = -1;
        if (MySingleton<Manager>.Instance.gameMode == Manager.GameMode.ChaseMode)
        {
            // Mirrors the forward scan, stepping down from the source car toward index 0.
            int i = sourceIndex - 1;
            int skipsLeft = skip;
            while( i >= 0)
            {
                if (MySingleton<Manager>.Instance.infoCarPrefabs[i].police == true)
                {
                    if (skipsLeft == 0)
                    {
                        iPrev = i;
                        break;
                    }
                    skipsLeft--;
                }
                i--;
            }
        }
        else if (MySingleton<Manager>.Instance.gameMode == Manager.GameMode.EscapeMode)
        {
            int i = sourceIndex - 1;
            int skipsLeft = skip;
            while( i >= 0)
            {
                if (MySingleton<Manager>.Instance.infoCarPrefabs[i].police == false)
                {
                    if (skipsLeft == 0)
                    {
                        iPrev = i;
                        break;
                    }
                    skipsLeft--;
                }
                i--;
            }
        }
        else
        {
            // Free mode: source 3 and skip 1 gives 1, while source 1 and skip 1 gives -1.
            if (sourceIndex > skip)
                iPrev = sourceIndex - 1 - skip;
        }

        if (iPrev == -1)
        {
            // Prev is only hidden here; GetNextCarIx shows it again on every call.
            NGUITools.SetActive(this.btPrevCar.gameObject, false);
        }
        else
        {
            if (moving)
                this.GetPreviousCarIx(iPrev, skip, false);
        }

        return iPrev;
    }

    public void UnlockSelected()
    {
        // Buy and price are hidden before the bought check, so they are gone even when the car was
        // already bought.
        NGUITools.SetActive(spPrice.gameObject, false);
        NGUITools.SetActive(btBuy.gameObject, false);

        InfoCar iSelectedCar = this.guiMenuLogic.currentCar.GetComponent<InfoCar>();

        // No balance check happens here; UpdateBuyGUI only shows Buy when the price fits the
        // balance.
        if (!iSelectedCar.isBought)
        {
			
            decimal price = (decimal)iSelectedCar.price;
            
			MySingleton<Manager>.Instance.billingManager.DebitBalance(price);

            // Parte visual
            Destroy(this.guiMenuLogic.currentCar);
            // Unity defers Destroy to the end of the frame, so the old car's transform can still
            // place the replacement here.
            this.guiMenuLogic.PutCar(MySingleton<Manager>.Instance.indexCurrentCar, iSelectedCar.transform);
            guiMenuLogic.currentCar.rigidbody.constraints = RigidbodyConstraints.FreezeAll;

            // The flag is set on the new instance, since the old InfoCar belongs to the destroyed
            // object.
            this.guiMenuLogic.currentCar.GetComponent<InfoCar>().isBought = true;
        }

        NGUITools.SetActive(BtSelectCar.gameObject, true);
        // The {0:0} format rounds the balance to a whole number.
        lbCredits.text = string.Format("{0:0}", MySingleton<Manager>.Instance.billingManager.GetCurrencyBalance());
    }

    public void UpdateBuyGUI()
    {
        GameObject car_selected = this.guiMenuLogic.currentCar;

        if (!car_selected.GetComponent<InfoCar>().isBought)
        {
            NGUITools.SetActive(this.BtSelectCar.gameObject, false);
            NGUITools.SetActive(this.spPrice.gameObject, true);
            lbPrice.text = string.Format("{0:0}", car_selected.GetComponent<InfoCar>().price);
            // The price is cast to decimal to compare it with the balance. A price equal to the
            // balance still shows Buy, for example price 500 with balance 500.
            if ((decimal)car_selected.GetComponent<InfoCar>().price <= MySingleton<Manager>.Instance.billingManager.GetCurrencyBalance())
            {
                NGUITools.SetActive(btBuy.gameObject, true);
            }
            else
            {
                NGUITools.SetActive(btBuy.gameObject, false);
            }
        }
        else
        {
            NGUITools.SetActive(btBuy.gameObject, false);
            NGUITools.SetActive(BtSelectCar.gameObject, true);
            NGUITools.SetActive(spPrice.gameObject, false);
        }
    }
}
