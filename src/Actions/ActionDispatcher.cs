namespace BraroLin.TSC.Actions
{
    /// <summary>
    /// Выполняет дополнительные действия компоненты.
    /// </summary>
    public static class ActionDispatcher
    {
        /// <summary>
        /// Выполняет действие <paramref name="actionName"/>.
        /// </summary>
        /// <exception cref="BraroLin.TSC.Exceptions.StateException">Действие не может быть выполнено.</exception>
        public static void Do(ActionName actionName)
        {
            // ActionName не содержит ни одного выполнимого действия.
            throw State.GetUnknownActionError(actionName.ToString()).ToException();
        }
    }
}
