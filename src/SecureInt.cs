/*
 * Keeps an int XORed with a random key, plus a checksum copy under a second key. All four masked
 * fields are mappable, so loaded values must agree under their keys, or the first read resets the
 * value to 0.
 */
using System;
using UnityEngine;
using Telreto.ObjectMapper;

[Mappable]
public class SecureInt
{
    #region Field members
    [MappingField("value", MappingFieldOption.Required)]
    private int _value;

    [MappingField("check_sum", MappingFieldOption.Required)]
    private int _checksum;

    [MappingField("key", MappingFieldOption.Required)]
    private int _key;

    [MappingField("check_sum_key", MappingFieldOption.Required)]
    private int _checksumKey;
    #endregion

    #region Constructors
    /// <summary>
    /// Default construction holds 0 under fresh keys.
    /// </summary>
    public SecureInt()
    {
        _key         = GenKey();
        _checksumKey = GenKey();
        SetValue(0);
    }

    public SecureInt(int val)
    {
        _key         = GenKey();
        _checksumKey = GenKey();
        SetValue(val);
    }
    #endregion

    #region Public properties
    public int Value
    {
        get
        {
            if (IsValid())
            {
                return GetValue();
            }
            else
            {
                SetValue(0);
                return GetValue();
            }
        }
        set
        {
            // A write to a state that fails the check stores 0 instead of the given value.
            var tmp = 0;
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
        // Re-keying reads first, so a state that failed the check comes back as 0 under the new
        // keys.
        _key           = GenKey();
        _checksumKey   = GenKey();
        SetValue(tmp);
    }
    #endregion

    #region Private methods
    private bool IsValid()
    {
        return (_value ^ _key) == (_checksum ^ _checksumKey);
    }

    private void SetValue(int val)
    {
        _value    = val ^ _key;
        _checksum = val ^ _checksumKey;
    }

    private int GetValue()
    {
        return _value ^ _key;
    }

    private int GenKey()
    {
        // Unity's integer Range excludes its upper bound, so keys never equal int.MaxValue.
        return UnityEngine.Random.Range(int.MinValue, int.MaxValue);
    }
    #endregion
}
