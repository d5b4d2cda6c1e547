namespace FairyEngine
{
    public class InputHelpers
    {
        /// <summary>
        /// Toggles a boolean value in whenever a condition is true, that  cannot 
        /// be called multiple times.
        /// </summary>
        /// <param name="condition">Condition to know when to toggle.</param>
        /// <param name="keyPressed">Boolean to verify if condition has not already been satisfied.</param>
        /// <param name="toggledValue">Boolean to modify.</param>
        /// <returns>True if the value has been toggled, False otherwise.</returns>
        public static bool NoRepeatToggle(bool condition, ref bool keyPressed, ref bool toggledValue)
        {
            // Toggles once per press: holding the condition true over many frames flips the value
            // only on the first frame.
            if (condition)
            {
                if (!keyPressed)
                {
                    keyPressed = true;
                    toggledValue = !toggledValue;
                    return true;
                }
            }
            else
            {
                // Releasing the condition rearms the toggle for the next press.
                keyPressed = false;
            }
            return false;
        }
    }
}
