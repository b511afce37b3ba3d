/*
 * Marks where a customer stands and where a returned cap is placed; when a point is unset, the
 * spot's own transform is used instead. It also keeps a reference to the customer at the spot,
 * which CustomerManager clears through ClearCustomer whenever it removes spawned customers.
 */
using UnityEngine;

public class CustomerServiceSpot : MonoBehaviour
{
    [Header("Points")]
    [SerializeField] private Transform customerSpawnPoint;
    [SerializeField] private Transform returnedCapPoint;

    private CustomerInteractable currentCustomer;

    public Transform CustomerSpawnPoint
    {
        get
        {
            if (customerSpawnPoint != null)
            {
                return customerSpawnPoint;
            }

            return transform;
        }
    }

    public Transform ReturnedCapPoint
    {
        get
        {
            if (returnedCapPoint != null)
            {
                return returnedCapPoint;
            }

            return transform;
        }
    }

    public CustomerInteractable CurrentCustomer => currentCustomer;

    public bool IsOccupied => currentCustomer != null;

    public void SetCustomer(CustomerInteractable customer)
    {
        currentCustomer = customer;
    }

    public void ClearCustomer()
    {
        currentCustomer = null;
    }
}
