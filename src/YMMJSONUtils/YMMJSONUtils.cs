/*
 * Defines six JSON value kinds and a FloatSize choice between Double and Single.
 */
using System;
using UnityEngine;

namespace YMMJSONUtils {
    public enum JObjectKind {
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null
    }

    public enum FloatSize {
        Double,
        Single
    }
}
