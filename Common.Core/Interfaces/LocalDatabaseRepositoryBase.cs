using System;
using System.Collections.Generic;
using Common.Core.Helpers;
using SQLite;
using Xamarin.Forms;

namespace Common.Core.Interfaces
{
    /// <summary>
    ///     Класс для работы локальной базой данных
    /// </summary>
    /// <typeparam name="TElement">
    ///     Тип локальной сущности
    /// </typeparam>
    /// <typeparam name="TKey">
    ///     Тип первичного ключа
    /// </typeparam>
    public class LocalDatabaseRepositoryBase<TElement, TKey> : ILocalDatabaseRepository<TElement, TKey>
        where TElement : new()
    {
        /// <summary>
        /// Static fields are per closed generic type, so each TElement/TKey pair has its own lock
        /// and calls on different entity types are not serialized against each other.
        /// </summary>
        private static object collisionLock = new object();

        public LocalDatabaseRepositoryBase()
        {
            // Every repository instance shares the connection resolved through DependencyService,
            // so the platform must register an ISqLite implementation before the first repository
            // is built.
            this.Database = DependencyService.Get<ISqLite>().Connection;
            string tableName = typeof(TElement).Name;
            // The table is looked up in sqlite_master by the entity's type name, and CreateTable
            // runs only when no row comes back.
            string sql = "SELECT name FROM sqlite_master WHERE type='table' AND name=?";
            string checkExist = this.Database.CreateCommand(sql, tableName).ExecuteScalar<string>();
            // A null scalar means the table does not exist yet.
            if (string.IsNullOrEmpty(checkExist))
            {
                this.Database.CreateTable<TElement>();
            }
        }

        /// <summary>
        /// Ссылка на объект для соединения с базой данных
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected SQLiteConnection Database { get; private set; }

        /// <summary>
        /// Удаление таблицы из БД
        /// </summary>
        public void DropTable()
        {
            lock (collisionLock)
            {
                this.Database.DropTable<TElement>();
            }
        }

        /// <summary>
        ///     Выборка всех строк в таблице локальной БД
        /// </summary>
        /// <returns>
        ///     Таблица локальной БД
        /// </returns>
        public IEnumerable<TElement> Retrieve()
        {
            // The lock covers only building the query; enumeration runs later, after the lock is
            // released.
            lock (collisionLock)
            {
                return this.Database.Table<TElement>();
            }
        }

        /// <summary>
        /// Выборка строки из БД по первичному ключу
        /// </summary>
        /// <param name="key">
        /// Первичный ключ
        /// </param>
        /// <returns>
        /// Объект
        /// </returns>
        public TElement Retrieve(TKey key)
        {
            lock (collisionLock)
            {
                // Get throws when no row has this key instead of returning a default value.
                return this.Database.Get<TElement>(key);
            }
        }

        /// <summary>
        ///     Сохранение списка элементов в локальную БД
        /// </summary>
        /// <param name="elements">
        ///     Список элементов
        /// </param>
        public void Save(IEnumerable<TElement> elements)
        {
            lock (collisionLock)
            {
                // InsertAll uses plain inserts in one transaction, so a row whose key already
                // exists fails the whole batch.
                this.Database.InsertAll(elements, runInTransaction: true);
            }
        }

        /// <summary>
        ///     Сохранение элемента в локальную БД
        /// </summary>
        /// <param name="element">
        ///     Сохраняемый элемент
        /// </param>
        [Obsolete("Метод сохранения должен возвращать результат. Используйте метод SaveRecord")]
        public void Save(TElement element)
        {
            lock (collisionLock)
            {
                // Replaces a row with the same primary key, otherwise inserts a new one.
                this.Database.InsertOrReplace(element);
            }
        }

        /// <summary>
        /// Сохранение элемента в локальную БД
        /// </summary>
        /// <param name="element">
        /// Сохраняемый элемент
        /// </param>
        /// <returns>
        /// Результат вставки
        /// </returns>
        public int SaveRecord(TElement element)
        {
            lock (collisionLock)
            {
                // Returns the row count reported by SQLite-net.
                return this.Database.InsertOrReplace(element);
            }
        }

        /// <summary>
        /// Добавление элемента в локальную БД
        /// </summary>
        /// <param name="element">
        /// Добавляемый элемент
        /// </param>
        /// <returns>
        /// Результат вставки
        /// </returns>
        public int InsertRecord(TElement element)
        {
            lock (collisionLock)
            {
                // Unlike SaveRecord, a duplicate key makes this insert fail instead of replacing
                // the row.
                return this.Database.Insert(element);
            }
        }

        /// <summary>
        /// Обновление элемента в локальной БД
        /// </summary>
        /// <param name="element">
        /// Обновляемый элемент
        /// </param>
        [Obsolete("Метод обновления должен возвращать результат. Используйте метод UpdateRecord")]
        public void Update(TElement element)
        {
            lock (collisionLock)
            {
                this.Database.Update(element);
            }
        }

        /// <summary>
        /// Обновление элемента в локальной БД
        /// </summary>
        /// <param name="element">
        /// Обновляемый элемент
        /// </param>
        /// <returns>
        /// Результат обновления
        /// </returns>
        public int UpdateRecord(TElement element)
        {
            lock (collisionLock)
            {
                // Matches on the primary key and returns 0 when no row has that key.
                return this.Database.Update(element);
            }
        }

        /// <summary>
        /// Обновление элементов в локальной БД
        /// </summary>
        /// <param name="elements">
        /// Обновляемый элемент
        /// </param>
        public void Update(IEnumerable<TElement> elements)
        {
            lock (collisionLock)
            {
                // All updates run in one transaction, so a failure rolls back the whole batch.
                this.Database.UpdateAll(elements, runInTransaction: true);
            }
        }

        /// <summary>
        /// Удаление элемента из локальной БД
        /// </summary>
        /// <param name="element">
        /// Удаляемый элемент
        /// </param>
        /// <returns>
        /// Результат удаления
        /// </returns>
        public int DeleteRecord(TElement element)
        {
            lock (collisionLock)
            {
                return this.Database.Delete(element);
            }
        }

        /// <summary>
        /// Удаление записи по ключу из локальной БД
        /// </summary>
        /// <param name="key">
        /// Первичный ключ таблицы
        /// </param>
        /// <returns>
        /// Результат удаления
        /// </returns>
        public int DeleteRecordByKey(object key)
        {
            lock (collisionLock)
            {
                // The key is an object here, not TKey, so its type is not checked at compile time.
                return this.Database.Delete<TElement>(key);
            }
        }

        /// <summary>
        /// Удаление всех записей локальной БД
        /// </summary>
        /// <returns>
        /// Результат удаления
        /// </returns>
        public int DeleteAllRecords()
        {
            lock (collisionLock)
            {
                // Removes every row but keeps the table, unlike DropTable.
                return this.Database.DeleteAll<TElement>();
            }
        }
    }
}
