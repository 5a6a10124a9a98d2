/*
 * Stores a float's bit pattern XORed with a random key, plus a checksum copy under a second key.
 * Reads check that both decode to the same bits and reset the value to 0 when they do not. Update
 * re-keys without changing the value.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

[Serializable]
public class SecureFloat
{
    /// <summary>
    /// Overlaps an int and a float at offset 0, so the raw float bits pass through integer XOR.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct Variable
    {
        [FieldOffset(0)]
        public int IntVar;

        [FieldOffset(0)]
        public float FloatVar;
    }
    #region Field members
    [SerializeField]
    private Variable _tmp;

    [SerializeField]
    private int _value;

    [SerializeField]
    private int _checksum;

    [SerializeField]
    private int _key;

    [SerializeField]
    private int _checksumKey;
    #endregion

    #region Constructors
    public SecureFloat(float val)
    {
        _key         = GenKey();
        _checksumKey = GenKey();
        SetValue(val);
    }
    #endregion

    #region Public properties 
    public float Value
    {
        get
        {
            if (IsValid())
            {
                return GetValue();
            }
            else
            {
                SetValue(0.0f);
                return GetValue();
            }
        }
        set
        {
            var tmp = 0.0f;
            // If the stored state fails the check, the new value is dropped and 0 is stored.
            if (IsValid())
            {
                tmp = value;
            }
            SetValue(tmp);
        }
    }
    #endregion

    #region Public methods
    public void Update()
    {
        var tmp        = Value;
        _key           = GenKey();
        _checksumKey   = GenKey();
        SetValue(tmp);
    }
    #endregion

    #region Private methods
    private bool IsValid()
    {
        // Bits 5 with key 3 store 6, and with checksum key 9 store 12. Both 6^3 and 12^9 give 5,
        // so the check passes.
        return (_value ^ _key) == (_checksum ^ _checksumKey);
    }

    private void SetValue(float val)
    {
        _tmp.FloatVar = val;
        _value        = _tmp.IntVar ^ _key;
        _checksum = _tmp.IntVar ^ _checksumKey;
    }

    private float GetValue()
    {
        _tmp.IntVar = _value ^ _key;
        return _tmp.FloatVar;
    }
    
    private int GenKey()
    {
        return UnityEngine.Random.Range(int.MinValue, int.MaxValue);
    }
    #endregion
}
