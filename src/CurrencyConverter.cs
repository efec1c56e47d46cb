/*
 * Formats prices for display from a currency code, using two tables filled in the constructor. One
 * holds full templates where % marks the price position, and the other holds bare symbols. Unknown
 * codes give an empty string from both lookups. Lookups are case-sensitive, so "usd" finds
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using HyperionApi;

namespace HyperionApi.Payment{
	public class CurrencyConverter{
		Dictionary<string, string> currencySymbol;
		Dictionary<string, string> fullPricing;


		public CurrencyConverter(){
			InitPricing ();
			InitSymbols ();
		}
		
		/// <summary>
		/// Every % in the template is replaced by the price string exactly as given, with no number
		/// formatting. ("4.99", "EUR") gives "4.99 €", and ("4.99", "SEK") gives "4.99 kr".
		/// </summary>
		public string GetPriceAndCurrency(string price, string currencyCode){
			if (fullPricing.ContainsKey (currencyCode)) {
				return fullPricing [currencyCode].Replace("%", price);
			}
			return string.Empty;
		}
		
		public string GetSymbol(string currencyCode){
			if (currencySymbol.ContainsKey (currencyCode)) {
				return currencySymbol[currencyCode];
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Codes that share a symbol stay distinct keys, so USD and CAD both render as "$%" with no
		/// country marker. Adding a code twice would make Dictionary.Add throw in the constructor.
		/// </summary>
		private void InitPricing(){
			fullPricing = new Dictionary<string, string> ();
			fullPricing.Add ("USD", "$%");
			fullPricing.Add ("CAD", "$%");
			fullPricing.Add ("MXN", "$%");
			fullPricing.Add ("AUD", "$%");
			fullPricing.Add ("NZD", "$%");
			fullPricing.Add ("JPY", "¥%");
			fullPricing.Add ("CNY", "¥%");
			fullPricing.Add ("SGD", "S$ %");
			fullPricing.Add ("HKD", "HK$%");
			fullPricing.Add ("TWD", "NT$ %");
			fullPricing.Add ("IDR", "Rp %");
			fullPricing.Add ("INR", "Rs %");
			fullPricing.Add ("RUB", "% p.");
			fullPricing.Add ("TRY", "% TL");
			fullPricing.Add ("ILS", "NIS %");
			fullPricing.Add ("ZAR", "R%");
			fullPricing.Add ("SAR", "SR %");
			fullPricing.Add ("AED", "AED %");
			fullPricing.Add ("GBP", "£%");
			fullPricing.Add ("DKK", "% kr");
			fullPricing.Add ("SEK", "% kr");
			fullPricing.Add ("CHF", "CHF %");
			fullPricing.Add ("NOK", "% kr"); 
			fullPricing.Add ("EUR", "% €"); 
		}
		
		
		/// <summary>
		/// Must hold the same codes as fullPricing for GetSymbol and GetPriceAndCurrency to agree.
		/// Each symbol is its template's text without the price and spacing.
		/// </summary>
		private void InitSymbols(){
			currencySymbol = new Dictionary<string, string> ();
			
			currencySymbol.Add ("USD", "$");
			currencySymbol.Add ("CAD", "$");
			currencySymbol.Add ("MXN", "$");
			currencySymbol.Add ("AUD", "$");
			currencySymbol.Add ("NZD", "$");
			currencySymbol.Add ("JPY", "¥");
			currencySymbol.Add ("CNY", "¥");
			currencySymbol.Add ("SGD", "S$");
			currencySymbol.Add ("HKD", "HK$");
			currencySymbol.Add ("TWD", "NT$");
			currencySymbol.Add ("IDR", "Rp");
			currencySymbol.Add ("INR", "Rs");
			currencySymbol.Add ("RUB", "p.");
			currencySymbol.Add ("TRY", "TL");
			currencySymbol.Add ("ILS", "NIS");
			currencySymbol.Add ("ZAR", "R");
			currencySymbol.Add ("SAR", "SR");
			currencySymbol.Add ("AED", "AED");
			currencySymbol.Add ("GBP", "£");
			currencySymbol.Add ("DKK", "kr");
			currencySymbol.Add ("SEK", "kr");
			currencySymbol.Add ("CHF", "CHF");
			currencySymbol.Add ("NOK", "kr"); 
			currencySymbol.Add ("EUR", "€"); 
		}
	}
}
