/*
 * Unity test harness for PurchaseTable. It loads four string products and, each time the button is
 * pressed, buys with power 100, up to 10 items, duplicates allowed. It then shows how many of each
 * product were bought.
 */
using UnityEngine;
using System.Collections.Generic;

public class purcahseTableTest : MonoBehaviour 
{
	PurchaseTable<string> testShop = new PurchaseTable<string>(10);
	
	string boughtItems = string.Empty; 
	
	void Start () 
	{
		testShop.Add(10, true, "Cheap&Duplcate");
		testShop.Add(90, false, "Expensive&NonDuplacte");
		testShop.Add(2, true, "WayCheap&Duplcate");
		testShop.Add(50, false, "Moderate&NonDuplacte");
		
		
	}
	
	void OnGUI ()
	{
		GUILayout.Label(boughtItems);
		
		if ( GUILayout.Button("buy"))
		{
			boughtItems = string.Empty;
			// Example: buying the 90 item first leaves 10. After that only the cost-2 item is
			// affordable, bought at 10, 8, 6 and 4, giving five items.
			List<string> boughtItemList = testShop.Buy(100, 10, true);
			

			Dictionary<string, int> totals = new Dictionary<string, int>();
			totals.Add("Cheap&Duplcate", 0);
			totals.Add("Expensive&NonDuplacte", 0);
			totals.Add("WayCheap&Duplcate", 0);
			totals.Add("Moderate&NonDuplacte", 0);

			foreach(string product in boughtItemList)
			{
				totals[product]++;
			}
			
			foreach (string key in totals.Keys)
			{
				boughtItems += key + "_Count: " + totals[key] + ",";
			}
			
			
		}
	}
}
