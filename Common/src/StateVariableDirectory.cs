/*
 * Supplies a fixed, ordered list that pairs each human-readable state variable name with its
 * identifier string from StateVariables. An iterator builds the list on demand. Each time a caller
 * enumerates StateVariablesDirectory, the getter runs from the top, creates fresh
 * StateVariableDirectoryEntry values and reads the StateVariables fields as they are at that
 * moment. Nothing is cached, so every enumeration repeats the work and reflects any reassignment
 * of those fields.
 */
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Helper for links between display names and the GUid values
    /// </summary>
    public static class StateVariableDirectory
    {
        /// <summary>
        /// Yields fourteen entries in the order written here, and callers that show or index the
        /// list see that order. Entries are structs, so a caller gets copies, and editing one does
        /// not change later enumerations.
        /// </summary>
        public static IEnumerable<StateVariableDirectoryEntry> StateVariablesDirectory
        {
            get
            {
                // Each yield pauses the getter until the caller asks for the next item, so a
                // caller that stops early, for example with First(), never builds the remaining
                // entries.
                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "ScaleSpeed K/H",
                    UUid = StateVariables.ScaleSpeedKH_1
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Demand Acceleration",
                    UUid = StateVariables.DemandDeriv_1
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "DisconnectCountDown (mS)",
                    UUid = StateVariables.DisconnectCountDownMS_1
                };


                // The bracketed part of a display name, such as (0-8) or (mS), is only text for
                // people, and the identifier comes solely from the StateVariables field.
                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "DieselNotch (0-8)",
                    UUid = StateVariables.DieselNotch08_1
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Horn (Long) 1",
                    UUid = StateVariables.HornLong_1
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Horn (Medium) 1",
                    UUid = StateVariables.HornMedium_1
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Horn (Short) 1",
                    UUid = StateVariables.HornShort_1
                };


                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Bell 1",
                    UUid = StateVariables.Bell_1
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Time of Day 1",
                    UUid = StateVariables.TimeOfDay_1
                };

                // The five Environ Switch entries differ only by their trailing number, which
                // matches the suffix of the field each one reads.
                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Environ Switch 1",
                    UUid = StateVariables.EnvironSwitch_1
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Environ Switch 2",
                    UUid = StateVariables.EnvironSwitch_2
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Environ Switch 3",
                    UUid = StateVariables.EnvironSwitch_3
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Environ Switch 4",
                    UUid = StateVariables.EnvironSwitch_4
                };

                yield return new StateVariableDirectoryEntry()
                {
                    DisplayName = "Environ Switch 5",
                    UUid = StateVariables.EnvironSwitch_5
                };

            }
        }
    }
}
