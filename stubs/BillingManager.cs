// Stand-in for the billing service behind Manager.billingManager. It answers unpaid: the balance
// is 0 credits, and only a test's own call to Credit may raise it.
using UnityEngine;

public class BillingManager : MonoBehaviour {
    private decimal _balance;

    public decimal GetCurrencyBalance() {
        return _balance;
    }

    public void DebitBalance(decimal amount) {
        _balance -= amount;
    }

    public void Credit(decimal amount) {
        _balance += amount;
    }
}
