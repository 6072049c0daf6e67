/*
 * Maps the log message lookup entity to its table keyed by Id and seeds one fixed Russian text per
 * VideoComplexLogType member. The seed rows reach the database only through migrations or
 * EnsureCreated: EF compares HasData against the model snapshot and emits inserts, updates or
 * deletes for rows that changed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexLogs
{
    public class VideoComplexLogMessageConfiguration : IEntityTypeConfiguration<VideoComplexLogMessageModel>
    {
        /// <summary>
        /// Only describes the model while it is being built; no query or insert runs here, so edits
        /// take effect only after a new migration.
        /// </summary>
        public void Configure(EntityTypeBuilder<VideoComplexLogMessageModel> builder)
        {
            // Naming the table explicitly keeps it independent of whatever DbSet property name the
            // context uses.
            builder.ToTable("VideoComplexLogMessage");

            // HasData needs an explicit key on every seeded row, which is why each row below sets
            // Id from an enum cast instead of a generated value; only Id is keyed, so ids 10 and
            // 12 can share the same message text.
            builder.HasKey(item => item.Id);

            // Ids here must match VideoComplexLogType values exactly; changing or renumbering a
            // row needs a migration and a matching enum change, or existing logs will show the
            // wrong text.
            builder.HasData(
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.PowerSupplyOn, Message = "Восстановилось питание видеокомплекса" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.PowerSupplyOff, Message = "Пропало питание видеокомплекса" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.ControllerConnectionOn, Message = "Восстановилось соединение с контроллером" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.ControllerConnectionOff, Message = "Пропало соединение с контроллером" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.CameraConnectionOn, Message = "Восстановилось соединение с камерой" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.CameraConnectionOff, Message = "Пропало соединение с камерой" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.HeaterIsNormal, Message = "Обогрев работает исправно" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.HeaterIsNotNormal, Message = "Обогрев работает неисправно" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.TemperatureRoseAboveNormal, Message = "Температура поднялась выше нормы" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.TemperatureDroppedToNormal, Message = "Температура в норме" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.TemperatureDroppedBelowNormal, Message = "Температура упала ниже нормы" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.TemperatureRoseToNormal, Message = "Температура в норме" },
                new VideoComplexLogMessageModel { Id = (int)VideoComplexLogType.AutoReloading, Message = "Автоматическая попытка перезагрузки камеры" }
            );
        }
    }
}
