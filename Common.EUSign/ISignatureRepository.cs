/*
 * Platform signing backend: signs and verifies data with a software or hardware key, lists USB
 * hardware keys and raises an event when one is plugged in.
 */
using System;
using System.Collections.Generic;
using Common.EUSign.Interfaces;
using Common.EUSign.Model;

namespace Common.EUSign
{
    public interface ISignatureRepository
    {
        event EventHandler<EventArgs> HardwareKeyPlugged;

        string GetStorageDirectory();

        bool IsPrivateKeyReaded();

        SignatureResult Sign(byte[] fileData, IKey key, string password);

        SignatureResult Verify(string signature, byte[] fileData);

        void ClearStoredKey();

        void InitUsb();

        List<HardwareKey> GetHardwareKeys();
    }
}
