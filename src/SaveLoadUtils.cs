/*
 * Stores optional values for save and load. Each value is preceded by a boolean flag named
 * "saved_" plus its name, and loading reads that flag first to decide whether the value is there.
 * Save and load must use the same names.
 */
using System;
using UnityEngine;

public static class SaveLoadUtils {
    public const string MAYBE_PREFIX = "saved_";

    /// <summary>
    /// Returns the flag it wrote, so callers can branch on it directly.
    /// </summary>
    public static bool SaveMaybe(bool save, ISaveLoadContext ctx, string variable) {
        ctx.Custom(MAYBE_PREFIX + variable, save);
        return save;
    }
    
    /// <summary>
    /// Casts the stored flag to bool, so the flag must have been saved under this name.
    /// </summary>
    public static bool LoadMaybe(ISaveLoadContext ctx, string variable) {
        return (bool)ctx.Custom(MAYBE_PREFIX + variable);
    }
    
    public static void SaveMaybeAdd(bool save, ISaveLoadContext ctx, string variable) {
        SaveMaybe(save, ctx, variable);
        
        if (save) {
            ctx.Field(variable);
        }
    }

    /// <summary>
    /// For example, SaveMaybeCustom(false, ctx, "Hp") writes only "saved_Hp" = false and returns
    /// null.
    /// </summary>
    public static object SaveMaybeCustom(bool save, ISaveLoadContext ctx, string customName, object variable = null) {
        SaveMaybe(save, ctx, customName);

        if (save) {
            return ctx.Custom(customName, variable);
        }

        return null;
    }
    
    /// <summary>
    /// getValue is called only when save is true, so the value is never computed when it is not
    /// stored.
    /// </summary>
    public static object SaveMaybeCustom(bool save, ISaveLoadContext ctx, string customName, Func<object> getValue) {
        SaveMaybe(save, ctx, customName);
        
        if (save) {
            return ctx.Custom(customName, getValue());
        }

        return null;
    }
    
    public static void LoadMaybeAdd(ISaveLoadContext ctx, string variable) {
        if (LoadMaybe(ctx, variable)) {
            ctx.Field(variable);
        }
    }
    
    /// <summary>
    /// Returns default(T) when the flag says nothing was saved.
    /// </summary>
    public static T LoadMaybeCustom<T>(ISaveLoadContext ctx, string customName) {
        if (LoadMaybe(ctx, customName)) {
            return (T)ctx.Custom(customName);
        }
        
        return default(T);
    }
    
    public static T LoadMaybeCustom<T>(ISaveLoadContext ctx, string customName, T defaultValue) {
        if (LoadMaybe(ctx, customName)) {
            return (T)ctx.Custom(customName);
        }
        
        return defaultValue;
    }
    
    /// <summary>
    /// When nothing was saved, setValue is not called and the target keeps its current value.
    /// </summary>
    public static void LoadMaybeCustom<T>(ISaveLoadContext ctx, string customName, Action<T> setValue) {
        if (LoadMaybe(ctx, customName)) {
            setValue((T)ctx.Custom(customName));
        }
    }

    // Для корректной обработки сохранения и загрузки ячеек, значения которых могут быть null, например:
    // ctx.Custom("DamageMap", MoveSr.DamageMap);

    public static T SaveCustomCheckNull<T>(ISaveLoadContext ctx, string customName, T value) where T : class {
        // When IsNull reports the value as null, an explicit null is stored through the typed
        // Custom overload.
        if (Extensions.UnityEngine.ObjectExtensions.IsNull(value)) {
            return (T)ctx.Custom<T>(customName, null);
        }
        
        return (T)ctx.Custom(customName, value);
    }
}
