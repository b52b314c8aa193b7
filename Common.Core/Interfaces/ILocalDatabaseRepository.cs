using System;
using System.Collections.Generic;

namespace Common.Core.Interfaces
{
    /// <summary>
    /// Абстрактный класс для работы локальной базой данных
    /// </summary>
    /// <typeparam name="TElement">Тип локальной сущности</typeparam>
    /// <typeparam name="TKey">Тип первичного ключа</typeparam>
    public interface ILocalDatabaseRepository<TElement, in TKey>
        where TElement : new()
    {
        /// <summary>
        /// Выборка всех строк в таблице локальной БД
        /// </summary>
        /// <returns>Таблица локальной БД</returns>
        IEnumerable<TElement> Retrieve();

        /// <summary>
        /// Выборка строки из БД по первичному ключу
        /// </summary>
        /// <param name="key">Первичный ключ</param>
        /// <returns>Объект</returns>
        TElement Retrieve(TKey key);

        /// <summary>
        /// Сохранение списка элементов в локальную БД
        /// </summary>
        /// <param name="elements">Список элементов</param>
        void Save(IEnumerable<TElement> elements);

        /// <summary>
        /// Сохранение элемента в локальную БД
        /// </summary>
        /// <param name="element">Сохраняемый элемент</param>
        [Obsolete]
        void Save(TElement element);

        /// <summary>
        /// Сохранение элемента в локальную БД
        /// </summary>
        /// <param name="element">Сохраняемый элемент</param>
        /// <returns>Результат вставки</returns>
        int SaveRecord(TElement element);

        /// <summary>
        /// Удаление таблицы из БД
        /// </summary>
        void DropTable();
    }
}
