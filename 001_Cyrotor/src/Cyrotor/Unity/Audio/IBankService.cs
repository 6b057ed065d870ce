/*
 * Loads and unloads banks by name or by AudioBank, each either synchronously or asynchronously;
 * the async calls take an optional callback that defaults to null.
 */
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	public interface IBankService : IService
	{
		void LoadBank(string bankName);
		void LoadBank(AudioBank audioBank);
		void LoadBankAsync(string bankName, AudioManager.BankCallback callback = null);
		void LoadBankAsync(AudioBank audioBank, AudioManager.BankCallback callback = null);
		void UnloadBank(string bankName);
		void UnloadBank(AudioBank audioBank);
		void UnloadBankAsync(string bankName, AudioManager.BankCallback callback = null);
		void UnloadBankAsync(AudioBank audioBank, AudioManager.BankCallback callback = null);
	}
}
