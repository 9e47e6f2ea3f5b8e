using System;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Информация для расчета следующего отдаваемого имени файла
    /// </summary>
    public class LastRevInFileInfo
    {
        /// <summary>
        /// Дата файла
        /// </summary>
        public DateTime FileCreationDate;

        /// <summary>
        /// Дата самой поздней (ВО ВРЕМЕНИ) ревизии в файле вне зависимости от того, в каком она состоянии (в сети/на диске/...)
        /// </summary>
        public DateTime LastRevDate;

        /// <summary>
        /// Новому имени файла надо быть online только если последний добавленный в файл был создан i) последним создан ii) сейчас в хранилище
        /// </summary>
        public bool Online;

        /// <summary>
        /// имя последнего добавленного в хранилище файла
        /// </summary>
        public string FileName;

        /// <summary>
        /// true, если следующая ревизия в данном файле должна быть полной - это значит, что если SkipUploadRevisionType != None - должны отсылать полную за ближайшую дату для данной базы
        /// </summary>
        public bool NextRevMustBeFull;

        /// <summary>
        /// тип ревизий, которые отправлять нельзя. Если или (a) последний добавленный в файл был полной, или (b) последний добавленный в файл был создан данной локацией, или (c)  SkipUploadRevisionType = None
        /// </summary>
        public RevBackupTypeFlags SkipUploadRevisionType;

        /// <summary>
        /// валидация последней ревизии в файле
        /// </summary>
        public ValidationStatus ValidationStatus;
    }
}
