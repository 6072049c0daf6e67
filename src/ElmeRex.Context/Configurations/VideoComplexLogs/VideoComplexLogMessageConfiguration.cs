using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexLogs
{
    public class VideoComplexLogMessageConfiguration : IEntityTypeConfiguration<VideoComplexLogMessageModel>
    {
        public void Configure(EntityTypeBuilder<VideoComplexLogMessageModel> builder)
        {
            builder.ToTable("VideoComplexLogMessage");

            builder.HasKey(item => item.Id);

            // Ids here must match VideoComplexLogType values exactly; changing or renumbering a
            // row needs a migration and a matching enum change, or existing logs will show the
            // wrong text.
            builder.HasData(
                new VideoComplexLogMessageModel { Id = 1, Message = "Восстановилось питание видеокомплекса" },
                new VideoComplexLogMessageModel { Id = 2, Message = "Пропало питание видеокомплекса" },
                new VideoComplexLogMessageModel { Id = 3, Message = "Восстановилось соединение с контроллером" },
                new VideoComplexLogMessageModel { Id = 4, Message = "Пропало соединение с контроллером" },
                new VideoComplexLogMessageModel { Id = 5, Message = "Восстановилось соединение с камерой" },
                new VideoComplexLogMessageModel { Id = 6, Message = "Пропало соединение с камерой" },
                new VideoComplexLogMessageModel { Id = 7, Message = "Обогрев работает исправно" },
                new VideoComplexLogMessageModel { Id = 8, Message = "Обогрев работает неисправно" },
                new VideoComplexLogMessageModel { Id = 9, Message = "Температура поднялась выше нормы" },
                new VideoComplexLogMessageModel { Id = 10, Message = "Температура в норме" },
                new VideoComplexLogMessageModel { Id = 11, Message = "Температура упала ниже нормы" },
                new VideoComplexLogMessageModel { Id = 12, Message = "Температура в норме" },
                new VideoComplexLogMessageModel { Id = 13, Message = "Автоматическая попытка перезагрузки камеры" }
            );
        }
    }
}
